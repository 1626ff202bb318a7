/*
 * Holds the state behind a program editor: the program and its pages, the publish progress and
 * countdown shown to the user, and a traffic-program protocol preview. UpdatePlayListModel stores
 * a program and, for traffic programs, translates it into a JtProgram. Setting JtProgramProtocol
 * then rebuilds JtProtocolModels, the row-by-row protocol listing, and updates the existing
 * collection in place. The protocol text can be copied to the clipboard from a background STA
 * thread with retries. The light constructor wires up events, commands, drop handlers and view
 * callbacks, and defers the layout-border setup to dispatcher idle time.
 */
using MediaToolkit.Model;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program;
using Brireria.Core.Program.JtProgram;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.ProgramImport.Model;
using Brireria.UI.Cloud;
using Brireria.UI.Cloud.AIAgent;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Component.Buttons;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.Helper;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.ViewModel.BottomTab;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Enumeration;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Path = System.IO.Path;
using Brireria.UI.Program.qt;
using Point = System.Windows.Point;
using Brireria.Base.Utils.Models;
using BLL.Program;
using PlayListData = Brireria.Core.Program.Model.Data.PlayListData;

#nullable enable
namespace Brireria.UI.Program.ViewModel
{
    /// <summary>
    /// 播放中心
    /// </summary>
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        private bool isLoadRelated = true;
        private bool isSelectRelated = true;
        private bool isErrorRelated = true;

        public double CanvasScale { get; set; } = 1.0;

        /// <summary>
        /// The same collection instance is kept for the lifetime of the view model;
        /// SyncJtProtocolModels changes its items in place instead of replacing it, so anything
        /// bound to it stays attached.
        /// </summary>
        private ObservableCollection<JtProtocolModel> _jtProtocolModels = new();

        private bool _isRulesChanging;
        private bool _isDurationChanging;
        private bool _isRepeatCountChanging;

        private bool _isSceneInitializing;

        /// <summary>
        /// Chains to the light constructor with do-nothing layout and Qt callbacks, so both
        /// delegates have a subscriber from the start.
        /// </summary>
        public PlayListEditViewModel() : this((_, _) => { }, () => { }) { }

        private Point _lastPosition = new Point(0, 0); // 记录移动前的组件初始位置
        private int _offset = 10;

        /// <summary>
        /// 是否在device切换时取消定制原有节目
        /// non need refresh on device changed
        /// </summary>
        private bool _suppressDeviceRelatedProgramOnSave;

        private brireria.Core.Device.Model.Device.DeviceModel _deviceModel;

        protected brireria.Core.Device.Model.Device.DeviceModel DeviceModel => _deviceModel;

        /// <summary>
        /// A semaphore with one slot, so only one holder at a time can pass.
        /// </summary>
        private readonly SemaphoreSlim _loadParamsLock = new(1, 1);
        private DateTime _lastInvokeTime = DateTime.MinValue;
        private readonly Base.Utils.Helper.ActionDebouncer<(PlayListData pldata, int start, Action theEnd, Action onPlayPositionOutOfRangeCallback)> _loadParamsDebouncer
            = new Base.Utils.Helper.ActionDebouncer<(PlayListData pldata, int start, Action theEnd, Action onPlayPositionOutOfRangeCallback)>(TimeSpan.Zero, default);

        private ObservableCollection<WidgetMediaStore> _fileItems = new ObservableCollection<WidgetMediaStore>();
        private ObservableCollection<WidgetMediaStore> _allFileItems = new ObservableCollection<WidgetMediaStore>();
        private double _borderScrollSpeed = 2; // 流动速度
        private double _borderWidth = 1;       // 线段宽度
        private string _firstBColor = "#FF0000";  // 颜色segment1
        private string _secondBColor = "#00FF00"; // 颜色segment2
        private bool _mediumVisibility = true;    // 素材是否可见
        private bool _layoutHeaderVisibility = true;
        private readonly List<LayoutBorderModel> DefautLayoutBorders = new List<LayoutBorderModel>();
        private ObservableCollection<Brireria.Core.Program.Models.JsonModel.MemberValue> _borderTypes = [];
        // css样式
        private ObservableCollection<Brireria.Core.Program.Models.JsonModel.MemberValue> _borderStyles = [];
        private ObservableCollection<Brireria.Core.Program.Models.JsonModel.MemberValue> _patternStyles = [];
        private bool _isClockWise = true;
        public Brireria.UI.Common.Component.DropHandler<AudioDetail> BkMusicDropHandler { get; set; }
        public Brireria.UI.Common.Component.DropHandler<WidgetData> WidgetDropHandler { get; set; }

        public Action NoSupportMediaFileAction { get; set; }
        public Action PopupPublishAction { get; set; }

        /// <summary>
        /// 节目设计器页面截图回调：参数为截图保存路径。
        /// </summary>
        public Action<string> ScenePageScreenShotAction { get; set; }

        public Action<ObservableCollection<WidgetContainerData>> OnWidgetChangedCallback { get; set; }

        public Action LoginAction { get; set; }
        public event Action? DeviceChangedForAiWatermarkPreview;
        public Action? ClearRelatedProgramsAction { get; set; }
        public Action<string>? TopSelectedRelatedProgramAction { get; set; }
        public bool IsLoaded { get; set; }


        // ── 公布按钮状态 ──
        private bool _isPublishButtonEnabled;
        public bool IsPublishButtonEnabled
        {
            get => _isPublishButtonEnabled;
            set => SetProperty(ref _isPublishButtonEnabled, value);
        }

        private bool _isBatchPublishButtonEnabled;
        public bool IsBatchPublishButtonEnabled
        {
            get => _isBatchPublishButtonEnabled;
            set => SetProperty(ref _isBatchPublishButtonEnabled, value);
        }

        /// <summary>
        /// True only when a page is selected and its page has at least one widget container; with
        /// no selection the lifted comparison gives false.
        /// </summary>
        public bool ClearIsEnabled => SelectedSceneListItem?.Page.WidgetContainers.Count > 0;
        // ── 公布进度状态属性 ──
        /// <summary>
        /// 是否显示公布进度
        /// </summary>
        private bool _isShowTaskRunning;

        public bool IsShowTaskRunning
        {
            get => _isShowTaskRunning;
            set => SetProperty(ref _isShowTaskRunning, value);
        }

        private int _publishProgress;

        /// <summary>
        /// 公布进度值
        /// </summary>
        public int PublishProgress
        {
            get => _publishProgress;
            set => SetProperty(ref _publishProgress, value);
        }

        private int _completedCount;

        /// <summary>
        /// 公布进度值
        /// </summary>
        public int CompletedCount
        {
            get => _completedCount;
            set => SetProperty(ref _completedCount, value);
        }

        private int _taskCount;

        /// <summary>
        /// 公布进度值
        /// </summary>
        public int TaskCount
        {
            get => _taskCount;
            set => SetProperty(ref _taskCount, value);
        }
        /// <summary>
        /// 国际化格式：公布中* (x/x)
        /// </summary>
        public string TaskProgressText
        {
            get
            {
                // Gives "(3/5)" for 3 of 5 tasks done; with a task count of zero or less the text
                // is empty.
                if (_taskCount > 0)
                {
                    return $"({_completedCount}/{_taskCount})";
                }
                return string.Empty;
            }
        }
        public string PublishRunningText
        {
            get
            {
                // The resource is a format string with a {0} slot: with progress the slot receives
                // the "(x/y)" text, otherwise the slot is removed, so a resource such as
                // "Publishing {0}" becomes "Publishing (3/5)" or "Publishing ".
                string res = ResourceDictionaryManager.GetResource("TaskCenter_PublishRunning_Static");
                if (!string.IsNullOrEmpty(TaskProgressText))
                {
                    return string.Format(res, TaskProgressText);
                }
                return res.Replace("{0}",string.Empty);
            }
        }


        private string jtProtocolText;

        /// <summary>
        /// 交通的定制的节目预览的控制字则的预览
        /// </summary>
        public string JtProtocolText
        {
            get => jtProtocolText;
            set
            {
                SetProperty(ref jtProtocolText, value);
            }
        }

        private bool _isShowTaskSuccess;

        /// <summary>
        /// 任务执行成功状态
        /// </summary>
        public bool IsShowTaskSuccess
        {
            get => _isShowTaskSuccess;
            set => SetProperty(ref _isShowTaskSuccess, value);
        }

        private bool _isShowTaskError;

        /// <summary>
        /// 任务执行失败状态
        /// </summary>
        public bool IsShowTaskError
        {
            get => _isShowTaskError;
            set => SetProperty(ref _isShowTaskError, value);
        }

        private bool _isShowSenceToolBar = true;
        public bool IsShowSenceToolBar
        {
            get => _isShowSenceToolBar;
            set => SetProperty(ref _isShowSenceToolBar, value);
        }
        public bool IsExsitPublishError { get; set; }
        // ── 公布倒计时显示状态 ──
        /// <summary>
        ///  公布倒计时剩余值
        /// </summary>
        private int _countdown;

        public int Countdown
        {
            get => _countdown;
            set => SetProperty(ref _countdown, value);
        }

        private string _beforeCountdown;

        /// <summary>
        /// 多语言中数字代替的串{0} 的之前的所有字符
        /// </summary>
        public string BeforeCountdown
        {
            get => _beforeCountdown;
            set => SetProperty(ref _beforeCountdown, value);
        }

        private string _afterCountdown;

        /// <summary>
        /// 多语言中数字代替的串{0} 的后面的所有字符
        /// </summary>
        public string AfterCountdown
        {
            get => _afterCountdown;
            set => SetProperty(ref _afterCountdown, value);
        }

        // ── 节目设计页面子控件 ──
        private bool _isShowTextEdit;
        public bool IsShowTextEdit
        {
            get => _isShowTextEdit;
            set
            {
                // Raises the change notification on every assignment, including one that repeats
                // the current value.
                _isShowTextEdit = value;
                RaisePropertyChanged(nameof(IsShowTextEdit));
            }
        }
        public View.TextEditControl TextEdit { get; set; }
        /// <summary>
        /// Hides the text editor first, then lets the attached control leave its widget; with no
        /// control attached only the flag changes.
        /// </summary>
        public void HideTextEdit()
        {
            IsShowTextEdit = false;
            TextEdit?.ExitWidget();
        }

        private double _conHeight = 0.0;
        private UserControl? _currentControl;

        private bool _isJtProgram;
        /// <summary>
        /// 是否是交通类型的节目，true：交通节目，false：暂时没判断
        /// </summary>
        public bool IsJtProgram
        {
            get => _isJtProgram;
            set
            {
                SetProperty(ref _isJtProgram, value);
                // Every assignment also switches the native preview between the "JT" and "TB"
                // device models, even when the value is unchanged.
                Brireria.UI.Program.qt.RtPreviewDll.SetDeviceModel(value ? "JT" : "TB");
            }
        }

        private bool _isHDMIInSupport;
        /// <summary>
        /// 是否支持HDMI输入，true：支持HDMI输入，false：暂时没判断
        /// </summary>
        public bool IsHDMIInSupport
        {
            get => _isHDMIInSupport;
            set => SetProperty(ref _isHDMIInSupport, value);
        }


        private bool _isEnvironmentMediaSupport;
        /// <summary>
        /// 是否支持支持环境媒体安装的控件Widget，true：是，false：暂时没判断
        /// </summary>
        public bool IsEnvironmentMediaSupport
        {
            get => _isEnvironmentMediaSupport;
            set => SetProperty(ref _isEnvironmentMediaSupport, value);
        }
        /// <summary>
        /// 是否是交通类型的节目，true：是交通节目，false：不是交通节目
        /// </summary>
        public Core.Program.Model.Data.ProgramType ProgramType
        {
            get => _programType;
            set
            {
                SetProperty(ref _programType, value);
                // IsJtProgram is derived here, so the preview device model always follows the
                // program type.
                this.IsJtProgram = value == Core.Program.Model.Data.ProgramType.JtProgram;
            }
        }

        private Core.Program.Model.Data.ProgramType _programType;

        private string _JtProgramProtocol;
        /// <summary>
        /// 交通节目的预览播放的协议（m9文件名  实际播放控制逻辑目前暂使用TouCh interface3.23-23）
        /// </summary>
        public string JtProgramProtocol
        {
            get => _JtProgramProtocol;
            set
            {
                SetProperty(ref _JtProgramProtocol, value);
                // Each new protocol rebuilds the protocol rows; this reads _jtProgram, which
                // UpdateJtProgramProtocol assigns before it sets this property.
                GetJtProtocolModels();
            }
        }


        public void UpdatePlayListModel(Core.Program.Model.Data.PlayListData playListData)
        {
            // A null program is ignored and leaves the current model and protocol as they are.
            if (playListData != null)
            {
                // Legacy aspect ratios are normalized before the model is stored and translated,
                // so the protocol is built from the normalized data.
                NormalizeAspectRatioForLegacyPrograms(playListData);
                playListModel = playListData;
                UpdateJtProgramProtocol();
            }
        }
        public void UpdateJtProgramProtocol()
        {
            if (ProgramType.IsJtProgram() && playListModel != null)
            {
                // The translator takes the program size as whole numbers; a fractional width or
                // height is truncated by the cast.
                JtProgram jtProgram = new JtProgram((int)playListModel.Width, (int)playListModel.Height);
                var jtCode = jtProgram.ToTrafficModel<PlayListData>(playListModel);
                // Only a successful translation replaces _jtProgram and the protocol; after a
                // failed one the previous preview stays on screen.
                if (jtCode == JtTranslatorCode.Success)
                {
                    _jtProgram = jtProgram;
                    JtProgramProtocol = jtProgram.ToTrafficProtocol();
                }
            }
        }

        private ICommand _durationChangedCommand;

        // ── 交通节目 duration 变更 ──
        public ICommand DurationChangedCommand =>
            _durationChangedCommand ??=
                new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(DurationChanged, _ => true);
        public void DurationChanged(object obj)
        {
            // 只有交通节目需要修改后更新;   common program only change duration ; widget with own Duration! do not sync
            if (ProgramType.IsJtProgram())
            {
                SaveData(true, false);
            }
        }

        public ObservableCollection<JtProtocolModel> JtProtocolModels
        {
            get => _jtProtocolModels;
            set => SetProperty(ref _jtProtocolModels, value);
        }

        private void GetJtProtocolModels()
        {
            // Without a protocol or a translated program, the previous rows are left untouched.
            if (string.IsNullOrWhiteSpace(JtProgramProtocol) || _jtProgram == null)
                return;

            // Rows produced by the currently selected widget are marked selected so the preview
            // can highlight them.
            Guid? widgetUuid = null;
            if (SelectedWidgetItem != null)
            {
                widgetUuid = SelectedWidgetItem?.Uuid;
            }

            var protocolModels = new List<JtProtocolModel>();
            {
                // The listing always starts with the "[all]" row and a count of every page,
                // including pages with no widgets.
                protocolModels.Add(new JtProtocolModel()
                {
                    Index = 1,
                    Context = "[all]",
                });
                protocolModels.Add(new JtProtocolModel()
                {
                    Index = 2,
                    Context = $"items={_jtProgram.Pages.Count}",
                });

                {
                    // index numbers the rows and continues from 3 after the two header rows; i
                    // numbers the pages.
                    int index = 3;
                    int i = 1;
                    foreach (var item in _jtProgram.Pages)
                    {
                        // A page without widgets adds no rows but still uses up an item number:
                        // with pages holding 2, 0 and 1 widgets the sections are "[item1]" and
                        // "[item3]", under "items=3".
                        if (item.Widgets.Count > 0)
                        {
                            protocolModels.Add(new JtProtocolModel()
                            {
                                Index = index++,
                                Context = $"[item{i}]",
                            });
                            protocolModels.Add(new JtProtocolModel()
                            {
                                Index = index++,
                                Context = $"param={item.Duration},1,1,1,0,5,1",
                            });
                            foreach (var child in item.Widgets)
                            {

                                if (child is Core.Program.JtProgram.MediaWidget.JtImageWidget)
                                {
                                    // Image widgets produce two protocol lines joined by the
                                    // separator; each of the first two pieces becomes its own row.
                                    var array = child.ToTrafficProtocol().Split(Jt_Protocol_Separator);
                                    protocolModels.Add(new JtProtocolModel()
                                    {
                                        Index = index++,
                                        Context = array[0] ?? "",
                                        IsSelected = child.Uuid == widgetUuid,
                                    });

                                    protocolModels.Add(new JtProtocolModel()
                                    {
                                        Index = index++,
                                        Context = array[1] ?? "",
                                        IsSelected = child.Uuid == widgetUuid,
                                    });
                                }
                                else
                                {
                                    // Any other widget's protocol is shown as one row, with the
                                    // line breaks removed.
                                    protocolModels.Add(new JtProtocolModel()
                                    {
                                        Index = index++,
                                        Context = child.ToTrafficProtocol().Replace(Jt_Protocol_Separator, "") ?? "",
                                        IsSelected = child.Uuid == widgetUuid,
                                    });
                                }

                            }
                        }
                        i++;
                    }

                    // The closing size row takes the next free index; index is not increased again
                    // after it.
                    protocolModels.Add(new JtProtocolModel()
                    {
                        Index = index,
                        Context = $"info={_jtProgram.W},{_jtProgram.H}",
                    });
                }
            }

            // The rows are updated before the text, so the listing and JtProtocolText stay in
            // step.
            SyncJtProtocolModels(protocolModels);
            JtProtocolText = JtProgramProtocol;
        }

        /// <summary>
        /// Matches rows by position: with 5 old rows and 3 new ones, the first 3 objects are
        /// overwritten and the last 2 removed; with 2 old and 4 new, 2 are overwritten and 2 added.
        /// </summary>
        private void SyncJtProtocolModels(List<JtProtocolModel> newModels)
        {
            int i = 0;
            for (; i < newModels.Count; i++)
            {
                if (i < _jtProtocolModels.Count)
                {
                    // 更新现有项（保持对象引用）
                    var existing = _jtProtocolModels[i];
                    var newModel = newModels[i];
                    existing.Index = newModel.Index;
                    existing.Context = newModel.Context;
                    existing.IsSelected = newModel.IsSelected;
                }
                else
                {
                    // 添加新项
                    _jtProtocolModels.Add(newModels[i]);
                }
            }

            // 移除多余项（从后往前删，避免索引错乱）
            while (_jtProtocolModels.Count > newModels.Count)
            {
                _jtProtocolModels.RemoveAt(_jtProtocolModels.Count - 1);
            }
        }

        public void UpdateSelectedJtProgramId(int id)
        {
            // Only a traffic playlist carries a program id; for any other playlist the call has no
            // effect.
            if (playListModel is JtPlayListData data)
            {
                data.JTProgramId = id;
            }
        }

        /// <summary>
        /// 协议导出
        /// </summary>
        public ICommand ProtocolExportCommand
        {
            get
            {
                // A new command object is built on every read of the property.
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>((res) =>
                {
                    var button = res as TwoImageToggleButton;
                    if (button == null)
                        return;

                    // The WPF clipboard has to be used from a single-threaded apartment thread, so
                    // the copy runs on a new thread set to STA before it starts.
                    Thread thread = new Thread(() =>
                    {
                        // Invoke runs synchronously on the UI thread, so the button is disabled
                        // before the first copy attempt and cannot start a second copy meanwhile.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            button.IsEnabled = false;
                        });

                        // 复制文本到剪贴板
                        bool isCopySuccess = false;
                        // The clipboard can be held open by another process; each failed attempt
                        // is logged and retried after 50 ms, for up to 10 attempts.
                        for (int i = 0; i < 10; i++)
                        {
                            try
                            {
                                Clipboard.SetText(JtProgramProtocol);
                                isCopySuccess = true;
                            }
                            catch (Exception exception)
                            {
                                NLogHelper.LogError(LogModuleType.Program, "复制失败:" + JtProgramProtocol + ";\n", exception);
                                Thread.Sleep(50);
                                continue;
                            }

                            // Reached only when SetText did not throw, so the loop ends after the
                            // first success.
                            break;
                        }

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // The button is enabled again whatever the outcome, and the result
                            // message tells success and failure apart.
                            button.IsEnabled = true;
                            if (!isCopySuccess)
                            {
                                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_CopyClipboard_Fail"), ResultType.Failed, 3);
                            }
                            else
                            {
                                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_CopyClipboard"), ResultType.Success, 3);
                            }
                        });
                    });

                    thread.SetApartmentState(System.Threading.ApartmentState.STA); // 设置为单线程单元（STA）
                    thread.Start();
                }, _ => true);
            }
        }



        private string GetLocalizedCountdownString()
        {
            return ResourceDictionaryManager.GetResource("TaskCenter_PublishSuccess_Static");
        }

        /// <summary>
        /// 多语言格式化串信息解析
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private CountdownResult ExtractNumberAndSurroundingStrings(string input)
        {
            CountdownResult result = new CountdownResult();
            const int timeoutMilliseconds = 1000;
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

            // The lazy group takes everything before the first "{0}" and the second group takes
            // the rest: "Done in {0} s" gives "Done in " and " s".
            string pattern = @"^(.*?)\{0\}(.*)$";
            // Matching is limited to one second; past that the regex throws a
            // RegexMatchTimeoutException.
            Regex regex = new Regex(pattern, RegexOptions.None, timeout);
            Match match = regex.Match(input);
            // With no "{0}", or with a line break before it, the match fails and both parts keep
            // their default values.
            if (match.Success)
            {
                if (match.Groups.Count >= 2)
                {
                    result.BeforeNumber = match.Groups[1].Value;
                }
                if (match.Groups.Count >= 3)
                {
                    result.AfterNumber = match.Groups[2].Value;
                }
            }
            return result;
        }
        // 交通节目的预览播放的辅助类
        private const string Jt_Protocol_Separator = "\r\n";
        /// <summary>
        /// The last successful translation of the current program; GetJtProtocolModels builds its
        /// rows from it.
        /// </summary>
        private JtProgram? _jtProgram;

        private bool _deferredVmInitCompleted;

        private const int FullProgressPercent = 100;
        private DispatcherTimer _timer;

        private Brireria.UI.Program.Helper.MediumDragHandler _mediumDragHandler;
        private MediumDropHandler mediumDropHandler;
        private bool _isSuperWideProgram;
        private bool _isSupportPageDuration;
        private Core.Program.Model.Data.PlayListData playListModel;
        private bool _importing;
        private ProgramImportFromDeviceTask _importTask;
        private Core.Program.Model.Data.WidgetContainerData containerSelected;
        private Core.Program.Model.Data.SceneData _selectedSceneListItem;
        private WidContainerSettingControlViewModel _widContainerSettingControlViewModel;
        private Core.Program.Model.Data.WidgetData _selectedWidget;
        private bool _isUserCustomerLayout;
        private bool _isShowNoWid;
        private bool _mediumImportVisibility;
        private bool _noFindMediumVisibility;
        private bool _canvasPanelVisibility;
        private bool _mediumHeaderVisibility;
        private ObservableCollection<LayoutBorderModel> customLayoutBorders;
        private Action _sceneDataChanged;
        private Action _sceneDataQtChanged;
        private int _selectSceneIndex;
        private int _programLoadSequence;
        private bool _programSwitchLoadInProgress;
        private int _selectedTabIndex;
        private int _selectedPropertySettingIndex;
        private ICommand tabSelectionChangedCommand;
        private ICommand publishCommand;
        private ICommand batchPublishCommand;
        private volatile bool IsUpdating;
        private volatile bool IsDruging;
        private DateTime _datePickerTime;
        private ICommand _CancelCommand;
        private ICommand _againImportCommand;
        private ICommand _deleteCommand;
        private ICommand _publishingTaskCenterClickCommand;
        private ICommand _publisherrorTaskCenterClickCommand;
        private ICommand _toolbarCommand;
        private ICommand _programPreviewCommand;
        private bool _isJT;
        private ICommand _partialUpdateCommand;
        private bool _isShowResolutionTip;
        private Brireria.Core.Program.Models.JsonModel.MemberValue _borderTypeSelected;
        private Brireria.Core.Program.Models.JsonModel.MemberValue _borderStylesSelected;
        private Brireria.Core.Program.Models.JsonModel.MemberValue _patternStylesSelected;
        private bool _isAntiClockWise;
        private bool _isHasBorder;
        private bool _isHasBorderColor;
        private AiAgentWindow aiAgentWindow;
        private TipsMessageWindow _tipsMessageWindow;

        /// <summary>
        /// Plain assignment replaces every handler added before, including the ones from the
        /// constructor, so afterwards only these two callbacks run.
        /// </summary>
        public void AttachViewSurface(Action<Brireria.UI.Program.Models.LayoutBorderModel, bool> layoutOp, Action initQt)
        {
            AddLayoutBorderAction = layoutOp;
            InitQtAction = initQt;
        }

        /// <summary>
        /// 轻量 ctor：不做任何 Qt / DeviceTaskMgr / Bootstrap 副作用。
        /// </summary>
        public PlayListEditViewModel(Action<LayoutBorderModel, bool> action, Action initQt) : base(false)
        {
            NLogHelper.LogInfo(LogModuleType.Program, "[PerfTiming] PlayListEditVM ctor (light) begin");

            // Events and commands are set up first, before the callbacks and drop handlers are
            // attached.
            SubscribeEvent();
            BindingCommand();

            // 边框标签的ui；ui.Program不引用View层控件，布局按钮创建后再填充
            UiDispatcherHelper.Post(() =>
            {
                InitDefalutLayoutBorder();
                InitCustomLayoutBorder();
            },DispatcherPriority.ApplicationIdle);

            
            // Removing the delegate before adding it means the same handler is never subscribed
            // twice.
            AddLayoutBorderAction -= action;
            AddLayoutBorderAction += action;
            InitQtAction -= initQt;
            InitQtAction += initQt;

            MediumDropHandler = new MediumDropHandler();
            MediumDragHandler = new Helper.MediumDragHandler();
            // Background-music drops and widget drops both report to one DataChanged handler.
            BkMusicDropHandler = new Brireria.UI.Common.Component.DropHandler<AudioDetail>();
            BkMusicDropHandler.DataChanged += DeviceDropHandler_DataChanged;
            WidgetDropHandler = new Brireria.UI.Common.Component.DropHandler<WidgetData>();
            WidgetDropHandler.DataChanged += DeviceDropHandler_DataChanged;

            NLogHelper.LogInfo(LogModuleType.Program, "[PerfTiming] PlayListEditVM ctor (light) end");
        }

        /// <summary>
        /// The pages were reordered in place: the selected page keeps its selection at its new
        /// index, and the page list is shown again.
        /// </summary>
        private void UpdateProgram()
        {
            // With no program loaded there is no page list to refresh.
            if (PlayListModel == null)
            {
                return;
            }

            // If the selected page moved from index 0 to 2, the stored index becomes 2; with no
            // selection, or a selection no longer in the list, the old index is kept.
            var index = SelectedSceneListItem == null ? -1 : PlayListModel.SceneItems.IndexOf(SelectedSceneListItem);
            if (index >= 0)
            {
                _selectSceneIndex = index;
            }
            // Raising the change for the whole model makes bound views read the reordered page
            // list again.
            RaisePropertyChanged(nameof(PlayListModel));
        }

        /// <summary>
        /// Recomputes the playing time of the background music of every page.
        /// </summary>
        private void UpdateAllAudiosContentStatus()
        {
            // A missing program gives an empty loop, and pages with no page, border or audio list
            // are skipped.
            foreach (var scene in PlayListModel?.SceneItems ?? [])
            {
                scene?.Page?.Border?.AudioListData?.SetDurationTime();
            }
        }

        /// <summary>
        /// The page panel changed the program playing on a device: the program list moves it to
        /// the top as the related program, and the device-to-program relation is stored.
        /// </summary>
        private void UpdateDeviceRelatedPrograms(string sn, string programUuid)
        {
            // The old related-program marks are cleared before the new program is moved to the
            // top, and only then is the relation saved for the device serial.
            ClearRelatedProgramsAction?.Invoke();
            TopSelectedRelatedProgramAction?.Invoke(programUuid);
            NormalSingleton<PlayListService>.Instance.UpdateDeviceRelatedProgram(sn, programUuid, 0);
        }

        /// <summary>
        /// Index of the page with this Uuid in the program; a page that is not there gives
        /// SceneItems.Count, one past the end, so the callers' range checks skip it.
        /// </summary>
        private int GetSelectSceneIndex(Guid uuid)
        {
            // Linear scan from the first page: with three pages and the Uuid on the second, the
            // result is 1. PlayListModel must not be null here, since its SceneItems are read
            // without a check.
            int i = 0;
            while (i < PlayListModel.SceneItems.Count && PlayListModel.SceneItems[i].Uuid != uuid)
            {
                i++;
            }
            return i;
        }
    }
}
