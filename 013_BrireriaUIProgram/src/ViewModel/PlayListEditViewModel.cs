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
using Base.MessageCenter;
using Config;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.ProgramCheck;
using Brireria.Core.TaskCenter;
using Point = System.Windows.Point;
using System.Threading.Tasks;
using Brireria.Base.Utils;
using Brireria.Base.Utils.Models;
using Brireria.Core.ProgramImport;
using Brireria.UI.Program.Converters;
using Brireria.UI.Program.View.BottomTab;
using System.Collections;
using BLL.Program;
using GongSolutions.Wpf.DragDrop.Utilities;
using Microsoft.Xaml.Behaviors;
using Brireria.Base.Uitls;
using Brireria.Core.Program.ProgramCheck.Models;
using Brireria.UI.TaskCenter.ViewModel;
using Brireria.UI.Program.View;
using Brireria.UI.Program.View.PartialUpdate;
using System.Windows.Media.TextFormatting;
using GongSolutions.Wpf.DragDrop;
using System.ComponentModel;
using Brireria.UI.Program.qt.widgets;
using Brireria.UI.Program.ViewModel.RightProperty.Table;
using static System.Convert;
using Brireria.Core.Device.Models;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Size = System.Drawing.Size;
using Brireria.UI.Device.ViewModel;
using static Brireria.UI.Program.qt.RtPreviewDll;
using Brireria.Bll.Model.Device;
using Brireria.UI.Program.ViewModel.RightProperty.Text;
using Brireria.Core.Program.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Brireria.UI.Program.ViewModel;
using Brireria.UI.TaskCenter;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.UI.Program.ViewModel.RightProperty.Office;
using Brireria.Core.Program.Models.JsonModel.ColorfulText;
using System.Globalization;
using System.Web;
using Config.Messages;
using Microsoft.WindowsAPICodePack.Dialogs;
using Brireria.Core.Device;
using Brireria.Core.Program.Models.JsonModel.DigitalClockMedia;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;
using Brireria.UI.Program.ViewModel.PartialUpdate;
#pragma warning disable SYSLIB1054
using brireria.Core.Device.Protocol;
using Brireria.Base.Network.Http.Interface;
using Brireria.Core.Program.Helper;
using Brireria.UI.Program.DataAccess;
using System.Buffers.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Media;
using log4net;
using Brireria.Base.Network;
using Brireria.UI.Cloud.Login;
using Window = System.Windows.Window;
using DataFormats = System.Windows.DataFormats;
using Grid = System.Windows.Controls.Grid;
using IDropTarget = GongSolutions.Wpf.DragDrop.IDropTarget;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.MessageBox;
using Vector = System.Windows.Vector;
using System.Windows.Shapes;
using BLL;
using PlayListData = Brireria.Core.Program.Model.Data.PlayListData;
using RectangleF = System.Drawing.RectangleF;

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

        private ObservableCollection<JtProtocolModel> _jtProtocolModels = new();

        private bool _isRulesChanging;
        private bool _isDurationChanging;
        private bool _isRepeatCountChanging;

        private bool _isSceneInitializing;

        /// <summary>
        /// The parameterless constructor passes handlers that do nothing, so the layout callback
        /// and the Qt init callback are never null.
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

        private readonly SemaphoreSlim _loadParamsLock = new(1, 1);
        private DateTime _lastInvokeTime = DateTime.MinValue;
        /// <summary>
        /// Debounces program-parameter loads with a zero delay; _loadParamsLock allows one load at
        /// a time.
        /// </summary>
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
        /// False when no scene is selected, because a null count compared with 0 gives false.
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
                // Progress is shown only while a task count is known; "(2/5)" means two of five
                // finished.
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
                string res = ResourceDictionaryManager.GetResource("TaskCenter_PublishRunning_Static");
                if (!string.IsNullOrEmpty(TaskProgressText))
                {
                    return string.Format(res, TaskProgressText);
                }
                // With no progress yet, the placeholder is removed instead of formatted, so the
                // text has no empty brackets.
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
                _isShowTextEdit = value;
                RaisePropertyChanged(nameof(IsShowTextEdit));
            }
        }
        public View.TextEditControl TextEdit { get; set; }
        /// <summary>
        /// Clears the flag before leaving the widget, so bindings hide the editor first.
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
                // Sends the preview library "JT" for traffic programs and "TB" for every other
                // program type.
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
                // Sets IsJtProgram together with the type, which also switches the preview device
                // model.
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
                GetJtProtocolModels();
            }
        }


        public void UpdatePlayListModel(Core.Program.Model.Data.PlayListData playListData)
        {
            if (playListData != null)
            {
                // The aspect ratio is normalized before the model is stored, so the protocol built
                // just after it uses the normalized width and height.
                NormalizeAspectRatioForLegacyPrograms(playListData);
                playListModel = playListData;
                UpdateJtProgramProtocol();
            }
        }
        /// <summary>
        /// The protocol and _jtProgram are replaced only when translation returns E_NONE; on any
        /// other code both keep their old values, so the preview can show the previous program.
        /// </summary>
        public void UpdateJtProgramProtocol()
        {
            if (ProgramType.IsJtProgram() && playListModel != null)
            {
                JtProgram jtProgram = new JtProgram((int)playListModel.Width, (int)playListModel.Height);
                var jtCode = jtProgram.ToTrafficModel<PlayListData>(playListModel);
                if (jtCode == JtTranslatorCode.Success)
                {
                    _jtProgram = jtProgram;
                    // Setting this property also rebuilds the protocol rows, so _jtProgram has to
                    // be assigned first.
                    JtProgramProtocol = jtProgram.ToTrafficProtocol();
                }
            }
        }

        private ICommand _durationChangedCommand;

        // ── 交通节目 duration 变更 ──
        public ICommand DurationChangedCommand =>
            _durationChangedCommand ??=
                new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(DurationChanged, _ => true);
        /// <summary>
        /// Only traffic programs save on a duration change; other programs keep per-widget
        /// durations and are not synced here.
        /// </summary>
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

        /// <summary>
        /// Rebuilds the protocol rows from the last translated program and marks the rows of the
        /// selected widget. It returns early while there is no protocol text or no translated
        /// program, so the previous rows stay visible.
        /// </summary>
        private void GetJtProtocolModels()
        {
            if (string.IsNullOrWhiteSpace(JtProgramProtocol) || _jtProgram == null)
                return;

            Guid? widgetUuid = null;
            if (SelectedWidgetItem != null)
            {
                widgetUuid = SelectedWidgetItem?.Uuid;
            }

            var protocolModels = new List<JtProtocolModel>();
            {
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
                    // Row numbers continue across pages: rows 1 and 2 are the header, so page rows
                    // start at 3. For example, one page holding a single text widget gives rows 3
                    // to 5 and then the info row 6.
                    int index = 3;
                    // The page number advances for every page, including empty ones, so the item
                    // numbers match page positions: with an empty second page, the third page is
                    // still written as [item3].
                    int i = 1;
                    foreach (var item in _jtProgram.Pages)
                    {
                        // Pages without widgets get no [item] or param rows, but the items= count
                        // above still includes them.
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
                                    // Image widgets give two protocol lines joined by the
                                    // separator, and each becomes its own row; the split assumes
                                    // at least two parts, since array[1] is read without a length
                                    // check. Both rows carry the same selection flag so the whole
                                    // image entry is highlighted.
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
                                    // Other widgets are shown as a single row, so the separator is
                                    // removed rather than split on.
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

                    // Index is not incremented here because this is the last row.
                    protocolModels.Add(new JtProtocolModel()
                    {
                        Index = index,
                        Context = $"info={_jtProgram.W},{_jtProgram.H}",
                    });
                }
            }

            // The rows are synced in place rather than replacing the collection, so existing row
            // objects and the bound list keep their identity.
            SyncJtProtocolModels(protocolModels);
            JtProtocolText = JtProgramProtocol;
        }

        /// <summary>
        /// Updates rows in place by position, adds any new rows at the end and trims extra rows
        /// from the end. After this the collection has exactly newModels.Count rows in the same
        /// order; an empty list clears it.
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
                // A new command is built on every read of the property, so each binding gets its
                // own instance; the button passed as the parameter is disabled while the copy runs
                // and re-enabled afterwards whether or not it succeeded.
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>((res) =>
                {
                    var button = res as TwoImageToggleButton;
                    if (button == null)
                        return;

                    // Clipboard access needs a single-threaded apartment, so the copy runs on a
                    // dedicated thread set to STA below, and the button state is changed through
                    // the dispatcher on both sides of the copy.
                    Thread thread = new Thread(() =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            button.IsEnabled = false;
                        });

                        // 复制文本到剪贴板
                        bool isCopySuccess = false;
                        // Retries up to 10 times, waiting 50 ms after each failure, because
                        // Clipboard.SetText throws when another process holds the clipboard open;
                        // the loop breaks on the first success.
                        for (int i = 0; i < 10; i++)
                        {
                            try
                            {
                                Clipboard.SetText(JtProgramProtocol);
                                isCopySuccess = true;
                            }
                            catch (Exception exception)
                            {
                                // Every failed attempt is logged with the full protocol text, so a
                                // busy clipboard can write up to ten entries for one click.
                                NLogHelper.LogError(LogModuleType.Program, "复制失败:" + JtProgramProtocol + ";\n", exception);
                                Thread.Sleep(50);
                                continue;
                            }

                            break;
                        }

                        Application.Current.Dispatcher.Invoke(() =>
                        {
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

                    // Must be set before Start; Clipboard calls from an MTA thread throw, so
                    // moving the work to a thread-pool task would break the copy.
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

            // Splits a localized format string at its first {0}: "Done {0}s" gives "Done " before
            // and "s" after. Without a {0} both parts keep their defaults. The timeout limits how
            // long the match can run.
            string pattern = @"^(.*?)\{0\}(.*)$";
            Regex regex = new Regex(pattern, RegexOptions.None, timeout);
            Match match = regex.Match(input);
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
        private JtProgram? _jtProgram;

        private bool _deferredVmInitCompleted;

        private const int MaxRetry = 100;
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
        /// Replaces the callbacks given to the constructor instead of adding to them.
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
            // Logged at the start and end of the constructor to time the lightweight setup.
            NLogHelper.LogInfo(LogModuleType.Program, "[PerfTiming] PlayListEditVM ctor (light) begin");

            SubscribeEvent();
            BindingCommand();

            // 边框标签的ui；ui.Program不引用View层控件，布局按钮创建后再填充
            UiDispatcherHelper.Post(() =>
            {
                InitDefalutLayoutBorder();
                InitCustomLayoutBorder();
            },DispatcherPriority.ApplicationIdle);

            
            // Removing before adding keeps one subscription for each delegate even if the same
            // delegate was already attached.
            AddLayoutBorderAction -= action;
            AddLayoutBorderAction += action;
            InitQtAction -= initQt;
            InitQtAction += initQt;

            MediumDropHandler = new MediumDropHandler();
            MediumDragHandler = new Helper.MediumDragHandler();
            BkMusicDropHandler = new Brireria.UI.Common.Component.DropHandler<AudioDetail>();
            // Background music and widget drops share the same DataChanged handler.
            BkMusicDropHandler.DataChanged += DeviceDropHandler_DataChanged;
            WidgetDropHandler = new Brireria.UI.Common.Component.DropHandler<WidgetData>();
            WidgetDropHandler.DataChanged += DeviceDropHandler_DataChanged;

            NLogHelper.LogInfo(LogModuleType.Program, "[PerfTiming] PlayListEditVM ctor (light) end");
        }

        #region 初始化
        private void EnsureDeferredViewModelInitialization()
        {
            // Runs once per instance. The flag is set before any subscription, so a later OnLoaded
            // call does not subscribe handlers a second time.
            if (_deferredVmInitCompleted) return;
            _deferredVmInitCompleted = true;

            NLogHelper.LogInfo(LogModuleType.PlayLIst, "[PerfTiming] PlayListEditVM deferred init begin");

            BorderTypes = MemberValue.GetBorderType();
            BorderStyles = MemberValue.GetColorBorderStyles();
            PatternStyles = MemberValue.PatternBorderStyles;

            // Subscribes to language changes so the border option labels follow the interface
            // language.
            CommonAppConfig.AppLanguageChanged += LangChanged;
            WidContainerSettingControlViewModel = new WidContainerSettingControlViewModel();

            MessageCenter.Instance.Subscribe("Program_PublishBtnIsEnableMessage", OnPublishBtnIsEnableAction);
            MessageCenter.Instance.Subscribe("Program_BatchPublishBtnIsEnableMessage", OnBatchPublishBtnIsEnableAction);
            ProgramCheckManager.GetInstance().SetProgramCheckAction(OnProgramCheckDeleteAction);
            MessageCenter.Instance.Subscribe("DeviceReadProgram", OnDeviceReadProgram);

            MessageCenter.Instance.Subscribe("TaskCenter_TaskStatusChanged", OnTaskCenter_TaskStatusChanged);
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

                // The lists are copied before the member helpers update their labels for the new
                // language.
                var borderTypesSave = BorderTypes.Select(m => m).ToList();
                MemberValue.UpdateMember (borderTypesSave);
                var borderTypeSelectedSave = BorderTypeSelected;
                // Setting the property to null and then restoring only the backing field makes the
                // bound selector drop and re-read its selection after the item texts change. The
                // restore bypasses the setter, so setter side effects do not run twice, and a
                // single notification follows.
                BorderTypeSelected = null;
                _borderTypeSelected = borderTypeSelectedSave;
                this.RaisePropertyChanged("BorderTypeSelected");

                var borderStylesSave = BorderStyles.Select(m => m).ToList();
                MemberValue.UpdateColorBorderStyles(borderStylesSave);
                // The same null-then-restore step is applied to the border style selection, for
                // the same reason.
                var borderStylesSelectedSave = BorderStylesSelected;
                BorderStylesSelected = null;
                _borderStylesSelected = borderStylesSelectedSave;
                this.RaisePropertyChanged("BorderStylesSelected");


                // These texts are built from language resources, so they are re-raised here to
                // refresh in the new language.
                RaisePropertyChanged("PublishRunningText");


                RaisePropertyChanged("ImportFailMessage");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.MultiLanguage, "多语言异常", ex);
            }
        }

        #endregion

        #region 添加素材
        private void OnAddMediaToScreenAction(object sender, MessageEventArgs e)
        {
            // A scene holds at most 20 windows. The check runs before any widget is created, so
            // nothing is registered when the limit has been reached.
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
            // The default widget size is half the playlist size, in whole pixels. For example,
            // 1920x1080 gives 960x540.
            var widgetSize = ((int)playListModel.Width / 2, (int)playListModel.Height / 2);
            var isRatio11 = false;
            if (e.Data is WidgetMediaStore widget)
            {
                widgetData = WidgetDataManager.Instance.CreateWidgetData(new DragWidgetItem<WidgetMediaStore>(WidgetTabType.Media, widget));
            }
            else if (e.Data is DragWidgetItem<DragItemData> widget2)
            {
                if (widget2.ItemData != null)
                {
                    // Analog clock widgets keep the size computed for their media type and are
                    // placed at (0, 0) instead of at the cascade position.
                    isRatio11 = widget2.ItemData.MediaType == MediaTypeEnum.ANALOG_CLOCK;
                    widgetSize = WidgetDataManager.Instance.GetWidgetWidthAndHeight(widget2.ItemData.MediaType, (int)playListModel.Width, (int)playListModel.Height);
                    widgetData = WidgetDataManager.Instance.CreateWidgetData(widget2, (int)Math.Min(playListModel.Width, playListModel.Height), ProgramType, widgetSize.Item2);
                }
            }

            if (widgetData == null) return;

            // The working copy is fetched by Uuid from the manager, and that copy is the one added
            // to the container.
            var newWidget = WidgetDataManager.Instance.GetWidgetData(widgetData.Uuid.ToString());
            if (newWidget == null) return;
            newWidget.Layout = new Layout()
            {
                width = $"{widgetSize.Item1}",
                height = $"{widgetSize.Item2}",
                x = "0",
                y = "0"
            };
            NormalizeAspectRatioForJtMedia(newWidget);

            if (SelectedSceneListItem != null && playListModel != null)
            {
                // The new container gets a ZOrder one above the current maximum, or 0 on an empty
                // page, so it draws on top.
                var maxZOrder = 0;
                if (SelectedSceneListItem.Page.WidgetContainers.Count != 0)
                {
                    maxZOrder = SelectedSceneListItem.Page.WidgetContainers.Max(x => x.ZOrder) + 1;
                }

                // The position is computed before the container is built, and _lastPosition is
                // advanced so the next window cascades from this one.
                var newPosition = CalculateNewPosition(playListModel.Width, playListModel.Height, _lastPosition, _offset);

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

                // The container must be on the page and have a preview before the widget is added
                // to it and previewed under its WinId.
                SelectedSceneListItem.Page.WidgetContainers.Add(ContainerSelected);

                AddWidgetContainerPreview(ContainerSelected);

                ContainerSelected.Contents.Widgets.Add(newWidget);
                AddWidgetPreview(ContainerSelected.WinId, newWidget);
                SetJtProgramWidgetDuration();
                // The data is saved before the preview ZOrder is applied and the real-time check
                // runs.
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
                // In normal programs, pictures, videos and web pages show ORIGINAL_SIZE when the
                // aspect ratio is locked and FULL otherwise. Other types, or a type string that
                // does not parse, are left unchanged.
                if (Enum.TryParse<MediaTypeEnum>(widgetData.Type, out var mediaType))
                {
                    // 图片、视频、网页按宽高比锁定状态设置显示比例,否则不改变
                    if (mediaType == MediaTypeEnum.PICTURE ||
                        mediaType == MediaTypeEnum.VIDEO ||
                        mediaType == MediaTypeEnum.HTML)
                    {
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

            // The aspect ratio lock can only be cleared when a border aspect ratio object exists.
            // DisplayRatio is set to FULL either way.
            if (widgetData.Border?.AspectRatio != null)
            {
                //Melnotix 客户端的 1-SATA “按宽高比保持”按钮应当禁用
                widgetData.Border.AspectRatio.IsLocked = false;
            }

            //Melnotix 节目都使用填充
            widgetData.DisplayRatio = "FULL";
        }

        /// <summary>
        /// Seeds the cascade so the first added window lands near the centre. For 1920x1080 the
        /// offset is min(192, 108) = 108 and the seed is (480 - 108, 270 - 108) = (372, 162). The
        /// first CalculateNewPosition step then gives (480, 270), which centres a 960x540 window.
        /// </summary>
        private void UpdateLastPosition()
        {
            if (PlayListModel == null)
            {
                return;
            }
            double width = PlayListModel.Width * 0.1f;
            double height = PlayListModel.Height * 0.1f;

            // The offset is 10% of the shorter side, truncated to int. A zero-sized model gives an
            // offset of 0, so every window lands on the seed point.
            _offset = (int)Math.Min(width, height);

            _lastPosition = new Point(PlayListModel.Width / 4d - _offset, PlayListModel.Height / 4d - _offset);
        }


        /// <summary>
        /// Finds a top-left corner for a half-width, half-height window by stepping diagonally from
        /// lastPosition by offset, so each new window is shifted from the previous one instead of
        /// stacking exactly on it. If it overflows the right edge, the window wraps to x = 0 and
        /// steps down once more. If it overflows the bottom edge, it wraps to y = 0. After more
        /// than maxTryCount attempts it falls back to (0, 0), so the loop always ends.
        /// </summary>
        private static Point CalculateNewPosition(double containerWidth, double containerHeight,
            Point lastPosition, float offset, int maxTryCount = 100)
        {
            double itemWidth = containerWidth / 2;
            double itemHeight = containerHeight / 2;

            // The item is always half the container, so an in-bounds position needs 0 <= X <=
            // containerWidth/2 and 0 <= Y <= containerHeight/2.
            bool IsOutOfBounds(Point pos) =>
                pos.X < 0 || pos.Y < 0 ||
                pos.X + itemWidth > containerWidth ||
                pos.Y + itemHeight > containerHeight;


            int loopCou = 0;
            Point newPosition;
            do
            {
                newPosition = new Point(
                    lastPosition.X + offset,
                    lastPosition.Y + offset
                );

                // For a 1920x1080 container with offset 108, X is valid up to 960. A step from X =
                // 912 gives 1020, which wraps to X = 0 and Y + 108.
                if (newPosition.X + itemWidth > containerWidth)
                {
                    newPosition = new Point(0, newPosition.Y + offset);
                }

                if (newPosition.Y + itemHeight > containerHeight)
                {
                    newPosition = new Point(newPosition.X, 0);
                }

                loopCou++;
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
            IsExsitPublishError = false;
        }
        private void OnTaskCenter_TaskGroupProgressChanged(object sender, MessageEventArgs message)
        {
            if (message.Data is TaskGroupProgressInfo progress)
            {
                // Progress is matched to this playlist by name, so updates for other playlists are
                // ignored.
                if (PlayListModel?.Name == progress.TaskName)
                {
                    // 更新总进度和计数
                    PublishProgress = progress.TotalProgress;
                    TaskCount = progress.TaskCount;

                    // 注意：需要计算已完成数量
                    if (progress.TotalProgress >= MaxRetry)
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
                // Only tasks whose name matches this playlist affect this view.
                if (PlayListModel?.Name != tasks.TaskName) return;

                // The error flag stays set until a retry message clears it, so a later successful
                // task in the same group still shows the error state.
                if (tasks.TaskStatus == CustomTaskStatus.TaskCompletedWithErrors)
                {
                    IsExsitPublishError = true;
                }

                var allTasks = PublichTaskManager.GetInstance().GetAllTasks();

                // A task counts as running unless it is Completed or TaskCompletedWithErrors. Only
                // one of the running, error and success panels is shown at a time, and the scene
                // toolbar stays hidden while any of them is shown.
                IsShowTaskRunning = allTasks.Any(t => t.TaskName == PlayListModel?.Name &&
                                                      t.TaskStatus != CustomTaskStatus.TaskCompletedWithErrors &&
                                                      t.TaskStatus != CustomTaskStatus.Completed);
                if (IsShowTaskRunning)
                {
                    IsShowTaskError = false;
                    IsShowTaskSuccess = false;
                    IsShowSenceToolBar = false;
                    return;
                }
                else
                {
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
                        // The success panel hides itself after the countdown ends and then
                        // restores the toolbar.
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
            // Any previous timer is stopped first, so a repeated success never leaves two timers
            // decrementing Countdown.
            StopAndDisposeTimer(); // 先停止并释放旧定时器
            Countdown = 5; // 设置倒计时为n秒
            NLogHelper.LogDebug(LogModuleType.Main, "计时器：开始启动倒计时流程");

            // The timer is created on the current dispatcher, so this method must be called on the
            // UI thread for ticks to reach the bound properties.
            _timer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher.CurrentDispatcher);
            _timer.Interval = TimeSpan.FromSeconds(1); // 每1秒触发一次
            _timer.Tick += Timer_Tick;

            // 提取并设置前后字符串
            var localizedString = GetLocalizedCountdownString();
            // The localized text is split around its number, so the view can show the live
            // Countdown between the two parts.
            var result = ExtractNumberAndSurroundingStrings(localizedString);
            BeforeCountdown = result.BeforeNumber;
            AfterCountdown = result.AfterNumber;
            NLogHelper.LogDebug(LogModuleType.Main, $"计时器：提取倒计时字符串结果 - 数字前: '{result.BeforeNumber}', 数字后: '{result.AfterNumber}'");

            _timer.Start();
            NLogHelper.LogDebug(LogModuleType.Main, $"计时器：已成功启动，开始倒计时，初始值：{Countdown}");
        }

        private void StopAndDisposeTimer()
        {
            if (_timer != null)
            {
                NLogHelper.LogDebug(LogModuleType.Main, $"计时器：StopAndDisposeTimer 被调用，当前倒计时值: {Countdown}");
                _timer.Stop();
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

            // A tick that was already queued can still arrive after StopAndDisposeTimer, so a null
            // or stopped timer is ignored.
            if (_timer == null || !_timer.IsEnabled)
            {
                return; // 如果定时器无效，直接退出，防止后续逻辑或不必要的日志
            }

            // 从资源获取原始字符串
            string localizedString = GetLocalizedCountdownString();

            // 提取
            var result = ExtractNumberAndSurroundingStrings(localizedString);

            // With a start value of 5, the display steps 5 to 0 over five ticks. The sixth tick,
            // at about 6 seconds, hides the panel.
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
                IsShowTaskSuccess = false;
                IsShowSenceToolBar = true;

                NLogHelper.LogDebug(LogModuleType.Main, "计时器：已恢复工具栏显示，倒计时流程完成");
            }
        }

        /// <summary>
        /// This handler is triggered by the task manager event, not by the message center.
        /// </summary>
        private void OnTaskStatusChanged(object sender, TaskStatusChangedEventArgs e)
        {
            // 更新任务运行状态可见性
            UpdateTaskRunningVisibility();
        }

        private void UpdateTaskRunningVisibility()
        {
            var allTasks = PublichTaskManager.GetInstance().GetAllTasks();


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
            // Deferred initialization must run before base.OnLoaded, so subscriptions and border
            // lists exist when loading continues.
            EnsureDeferredViewModelInitialization();
            base.OnLoaded();

            // Removing the handler before adding it keeps exactly one subscription when OnLoaded
            // runs more than once.
            PublichTaskManager.GetInstance().TaskStatusChanged -= OnTaskStatusChanged;
            PublichTaskManager.GetInstance().TaskStatusChanged += OnTaskStatusChanged;

            NLogHelper.LogInfo(LogModuleType.PlayLIst, $"[PerfTiming] PlayListEditVM.OnLoaded hash={GetHashCode()} sn={DeviceModel?.Sn ?? "-"}");
        }


        /// <summary>
        /// The method is async void, so the screenshot finishes after OnUnLoad has returned to its
        /// caller, and any exception it throws is not seen by that caller.
        /// </summary>
        public override async void OnUnLoad()
        {
            // 清除埋点加载上下文
            ProgramEditTrackingHelper.ClearProgramContext();
            // 清除 AI 创作埋点加载上下文
            AiCreationTrackingHelper.ClearProgramContext();

            base.OnUnLoad();

            // The handler is detached so a view model that has been unloaded no longer updates
            // visibility when tasks change.
            PublichTaskManager.GetInstance().TaskStatusChanged -= OnTaskStatusChanged;

            //为防止ai代理窗口还在开启状态时， 退出时需要把窗口关闭释放内存
            if (aiAgentWindow != null)
            {
                aiAgentWindow.Close();
            }

            await OnScreenShot();
            NLogHelper.LogInfo(LogModuleType.PlayLIst, $"[PerfTiming] PlayListEditVM.OnUnLoad hash={GetHashCode()} sn={DeviceModel?.Sn ?? "-"}");
        }

        #endregion

        /// <summary>
        /// The finalizer detaches every message subscription this view model made. If another
        /// subscription is added, it needs a matching unsubscribe here.
        /// </summary>
        ~PlayListEditViewModel()
        {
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
            // Only a positive imported count is tracked. Zero, a negative count or a non-int
            // payload is ignored.
            if (message.Data is int and > 0)
            {
                TrackMediaEdit(MediaTypeManagerOperationType.ImportMedia);
            }
        }
        
        private void OnDeviceReadProgram(object sender, MessageEventArgs message)
        {
            if (message.Data is PlayListData playListModel)
            {
                TrackProgramManagement(ProgramManagementOperationType.EditProgram, playListModel.Name, true);
                this.PlayListModel = playListModel;
            }
        }

        private void OnPublishBtnIsEnableAction(object sender, MessageEventArgs message)
        {
            if (message.Data is bool isEnalba)
            {
                // While a task is running, enable requests are ignored, so the publish button
                // stays in its running state.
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

        private void DeviceDropHandler_DataChanged(object sender, EventArgs e)
        {
            UpdateIndex();
            SaveData(true);
        }

        private void UpdateIndex()
        {
            AudioListData audioListData = SelectedSceneListItem?.Page.Border.AudioListData;
            if (audioListData == null)
            {
                return;
            }

            // Audio indexes are renumbered from 1 in list order after every drop, so they stay
            // contiguous with no gaps.
            int index = 1;
            foreach (AudioDetail audio in audioListData.audioList)
            {
                audio.Index = index++;
            }
        }

        /// <summary>
        /// The pages were reordered in place: the selected page keeps its selection at its new
        /// index, and the page list is shown again.
        /// </summary>
        private void UpdateProgram()
        {
            if (PlayListModel == null)
            {
                return;
            }

            var index = SelectedSceneListItem == null ? -1 : PlayListModel.SceneItems.IndexOf(SelectedSceneListItem);
            if (index >= 0)
            {
                _selectSceneIndex = index;
            }
            RaisePropertyChanged(nameof(PlayListModel));
        }

        /// <summary>
        /// Recomputes the playing time of the background music of every page.
        /// </summary>
        private void UpdateAllAudiosContentStatus()
        {
            foreach (var scene in PlayListModel?.SceneItems ?? [])
            {
                scene?.Page?.Border?.AudioListData?.SetDurationTime();
            }
        }

        #endregion
        
        #region 监听鼠标，是否在选中其他控件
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
                // The rule conversion and the save run only on a real change. Setting the same
                // value again does nothing and does not raise PropertyChanged.
                if (_isSupportPageDuration != value)
                {
                    var oldValue = _isSupportPageDuration;
                    _isSupportPageDuration = value;
                    
                    // 只有在值真正改变时才处理
                    if (SelectedSceneListItem != null)
                    {
                        string currentRule = SelectedSceneListItem.Rules;
                        
                        // 如果设备不再支持按时长播放，需要重置规则
                        if (!value && Core.Program.Utils.IsDurationRule(currentRule))
                        {
                            // 将时长转换为播放次数
                            long durationMs = SelectedSceneListItem.Duration ?? 0;
                            long intervalMs = SelectedSceneListItem.CalculatedDuration ?? 0;
                            long calculatedRepeatCount = 1;
                            
                            if (durationMs > 0 && intervalMs > 0)
                            {
                                // Ceiling division, so the converted play count covers at least
                                // the whole configured duration. For example, Duration 10000 ms
                                // with CalculatedDuration 3000 ms gives (10000 + 2999) / 3000 = 4
                                // plays, not 3. If either value is missing or zero, the count
                                // stays at 1.
                                calculatedRepeatCount = (durationMs + intervalMs - 1) / intervalMs;
                                // This is a floor at one play, so a page is never set to repeat
                                // zero times.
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
                            // The count is set before Rules switches to "TIMES". The flag stays
                            // raised until both writes and the save are done, so any handler
                            // watching the scene item sees both changes together. The finally
                            // block clears the flag even if SaveData throws.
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
                            // The model is saved only when the converted rule differs, so an
                            // unchanged rule causes no write.
                            if (currentRule != convertedRule)
                            {
                                NLogHelper.LogInfo(LogModuleType.ProgramEdit,
                                    $"播放规则：IsSupportPageDuration从 {oldValue} 变为 {value}，页面 {SelectedSceneListItem.Page?.Name} (UUID: {SelectedSceneListItem.Uuid}) 规则已转换: {currentRule} -> {convertedRule}");
                                SelectedSceneListItem.Rules = convertedRule;
                                SaveData(true);
                            }
                        }
                    }
                    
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
                    // Legacy display-ratio fields are normalized before the model is stored and
                    // PropertyChanged is raised. Bindings and the import, super-wide and
                    // screen-size updates below therefore see the adjusted values.
                    NormalizeAspectRatioForLegacyPrograms(value);
                    playListModel = value;
                    RaisePropertyChanged(nameof(PlayListModel));
                    UpdateImportTask();
                    CheckIsSuperWideProgram(DeviceModel);
                    UpdateContainerSelectedScreenSize();
                }

                // This runs even when the same model is assigned again, so the last position and
                // the drag handler's program size get refreshed without replacing the model.
                UpdateLastPosition();

                if (MediumDragHandler != null)
                {
                    // The drag handler gets the program size as whole pixels, with 0 when there is
                    // no model. A fractional width is truncated, not rounded.
                    MediumDragHandler.ProgramWidth = (int)(PlayListModel?.Width ?? 0);
                    MediumDragHandler.ProgramHeight = (int)(PlayListModel?.Height ?? 0);
                }
            }
        }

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
                        // Every container's aspect-ratio lock is cleared, whatever its content.
                        container.Border.AspectRatio.IsLocked = false;
                    }

                    System.Collections.ObjectModel.ObservableCollection<Core.Program.Model.Data.WidgetData> widgets = container?.Contents?.Widgets;
                    if (widgets == null)
                    {
                        continue;
                    }

                    foreach (Core.Program.Model.Data.WidgetData widget in widgets)
                    {
                        // Only Image, Video and Flash widgets that have an AspectRatio are
                        // touched. For these, an empty ratio becomes "FULL" and unlocked,
                        // "ORIGINAL_SIZE" becomes locked, and "FULL" becomes unlocked. The text
                        // comparison ignores case and the stored spelling is rewritten to upper
                        // case. Any other ratio keeps its stored lock state.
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

        private void CheckIsSuperWideProgram(DeviceModel deviceModel)
        {
            if (deviceModel != null && PlayListModel != null)
            {
                // The program counts as super-wide only when it is wider than the device's
                // MaxWidth and the device does not report protocol debugging. With no device or no
                // model, the previous flag is left unchanged.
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

        private void UpdateImportTask()
        {
            if (ImportTask != null)
            {
                // The handler is detached from the old task before a new lookup, so a task for a
                // previously shown program no longer pushes updates into this view.
                NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.RemoveTaskEventHandler(ImportTask.TaskId,
                    OnTaskChangedHandler);
            }

            var task = NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.FindTask(PlayListModel?.Uuid);

            // An import that already finished while this program was not shown is reported once
            // here, and its task is removed. A later lookup then finds nothing and does not report
            // it again.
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
                    // The handler is removed before it is added, so calling this repeatedly on the
                    // same task never registers it twice.
                    NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.RemoveTaskEventHandler(task.TaskId,
                        OnTaskChangedHandler);
                    NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.AddTaskEventHandler(task.TaskId,
                        OnTaskChangedHandler);
                }

                Importing = task != null && task.Status != ProgramImportFromDeviceTaskStatus.ImportSuccess;
            }
        }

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
                // The model is reloaded only if the finished import belongs to the program
                // currently open. The success message is shown either way.
                if (PlayListModel?.Uuid == e.ProgramListData?.Uuid)
                {
                    LoadParams(PlayListModel, 0, null, InitQtAction);
                }
            }
            else if (e.Status == ProgramImportFromDeviceTaskStatus.ImportFailed)
            {
                // A failed task is kept so ImportFailMessage can show its fail code.
                // ImportFailMessage is raised explicitly because the same task instance may be
                // assigned again, and SetProperty would then report no change.
                ImportTask = e;
                RaisePropertyChanged(nameof(ImportFailMessage));
            }
        }

        public ProgramImportFromDeviceTask ImportTask
        {
            get => _importTask;
            set
            {
                // ImportFailMessage is derived from ImportTask, so it is refreshed whenever the
                // task reference changes.
                if (SetProperty(ref _importTask, value))
                {
                    RaisePropertyChanged(nameof(ImportFailMessage));
                }
            }
        }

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
                if (SetProperty(ref _widContainerSettingControlViewModel, value) && value != null)
                {
                    SetupWidContainerSettingControlViewModel(value);
                }
            }
        }

        /// <summary>
        /// The page panel changed the program playing on a device: the program list moves it to
        /// the top as the related program, and the device-to-program relation is stored.
        /// </summary>
        private void UpdateDeviceRelatedPrograms(string sn, string programUuid)
        {
            ClearRelatedProgramsAction?.Invoke();
            TopSelectedRelatedProgramAction?.Invoke(programUuid);
            NormalSingleton<PlayListService>.Instance.UpdateDeviceRelatedProgram(sn, programUuid, 0);
        }

        private void SetupWidContainerSettingControlViewModel(WidContainerSettingControlViewModel vm)
        {
            vm.GetPlayListModelAction = () => PlayListModel;
            vm.GetDeviceModelAction = () => DeviceModel;
            vm.OnPageChangedAction = HandlePageChanged;
            vm.OnPageAddedAction = HandlePageAdded;
            vm.OnPageDeletedAction = HandlePageDeleted;
            vm.OnPageCopiedAction = HandlePageCopied;
            vm.UpdateDeviceRelatedProgramsAction = UpdateDeviceRelatedPrograms;
            // The order of these steps matters: the program is updated first, then indexes and
            // audio status are recomputed, and the save comes last so it stores the recomputed
            // values.
            vm.OnPageOrderChangedAction = () =>
            {
                UpdateProgram();
                UpdateIndex();
                UpdateAllAudiosContentStatus();
                SaveData(true);
            };
            vm.OnPlayListModelUpdatedAction = (playList) =>
            {
                PlayListModel = playList;
                SaveData(true);
            };

        }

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
            var backgroundScene = new BackgroundScene(PlayListModel);

            // Guid.Empty means a blank page. Any other id copies that page's content into the new
            // page.
            if (copyFromPage != Guid.Empty)
            {
                backgroundScene.CopyFromScene(copyFromPage);
            }

            PlayListModel.SceneItems.Insert(pageIndex, backgroundScene);

            RaisePropertyChanged(nameof(PlayListModel));
            RaisePropertyChanged(nameof(SelectedSceneListItem));
            SaveData(true);
            TrackMediaEdit(MediaTypeManagerOperationType.AddPage);
        }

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

        /// <summary>
        /// Index of the page with this Uuid in the program; a page that is not there gives
        /// SceneItems.Count, one past the end, so the callers' range checks skip it.
        /// </summary>
        private int GetSelectSceneIndex(Guid uuid)
        {
            int i = 0;
            while (i < PlayListModel.SceneItems.Count && PlayListModel.SceneItems[i].Uuid != uuid)
            {
                i++;
            }
            return i;
        }

        private void HandlePageCopied(Guid uuid)
        {
            int index = GetSelectSceneIndex(uuid);
            
            // The copy is inserted directly after its source page. An id that is not found adds
            // nothing and saves nothing.
            if (index >= 0 && index < PlayListModel.SceneItems.Count)
            {
                var backgroundScene = new BackgroundScene(PlayListModel);
                backgroundScene.CopyFromScene(uuid);
                
                PlayListModel.SceneItems.Insert(index + 1, backgroundScene);

                RaisePropertyChanged(nameof(PlayListModel));
                RaisePropertyChanged(nameof(SelectedSceneListItem));
                SaveData(true);
                TrackMediaEdit(MediaTypeManagerOperationType.CopyPage);
            }
        }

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

        public ObservableCollection<LayoutBorderModel> CustomLayoutBorders
        {
            get => customLayoutBorders;
            set
            {
                customLayoutBorders = value;
                RaisePropertyChanged(nameof(CustomLayoutBorders));
            }
        }

        public Action<LayoutBorderModel, bool> AddLayoutBorderAction { get; set; }

        public Action AfterLayoutBorderAction { get; set; }

        public Action InitQtAction { get; set; }

        /// <summary>
        /// 初始化7个默认布局
        /// </summary>
        private void InitDefalutLayoutBorder()
        {
            // Clearing first lets this method run more than once without duplicating the presets.
            // The first entry is an empty layout with no panes.
            DefautLayoutBorders.Clear();
            DefautLayoutBorders.Add(new LayoutBorderModel()
            {
                LayoutBorders = new List<UI.Program.Models.LayoutBorder>()
            });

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

            // Thirds are stored as 33.33, with the last pane starting at 66.67. Its right edge
            // therefore lands at 100.00 rather than 99.99.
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

            DefautLayoutBorders.Add(new LayoutBorderModel()
            {
                LayoutBorders = new List<UI.Program.Models.LayoutBorder>()
                {
                    new() { PercentX = 0, PercentY = 0, PercentHeight = 100, PercentWidth = 25 },
                    new() { PercentX = 25, PercentY = 0, PercentHeight = 100, PercentWidth = 50 },
                    new() { PercentX = 75, PercentY = 0, PercentHeight = 100, PercentWidth = 25 },
                }
            });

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
            // The list is replaced synchronously. When there is no file, callers still get an
            // empty list to bind to.
            CustomLayoutBorders = new ObservableCollection<LayoutBorderModel>();
            var filePath = CommonFolderHelper.LayoutBorderPath;
            if (!File.Exists(filePath))
            {
                return;
            }

            // The file is read and parsed off the UI thread. The list is then filled and the
            // callback invoked in the continuation. An empty file, or one that parses to null,
            // adds nothing.
            TaskAsyncHelper.Run(() =>
                {
                    var content = File.ReadAllText(filePath);
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        return null;
                    }

                    var result = iJsonConvert.DeserializeObject<List<LayoutBorderModel>>(content);
                    return result;
                },
                (list) =>
                {
                    if (list != null)
                    {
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
            // A layout is saved only from a page that has at least one container. If the name
            // prompt is cancelled or returns blank, nothing is stored.
            if (PlayListModel == null || data?.Page.WidgetContainers is not { Count: > 0 })
            {
                return;
            }

            string name = SetLayoutName();
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            double width = PlayListModel.Width;
            double height = PlayListModel.Height;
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
                    // Pixel values are divided by the program size. For example, on a 1920×1080
                    // program, a container 960 px wide at x 480 becomes width 50 and x 25.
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
            // The whole collection is rewritten on each save, replacing the file. Its contents
            // therefore always match CustomLayoutBorders.
            File.WriteAllText(CommonFolderHelper.LayoutBorderPath, iJsonConvert.SerializeObject(CustomLayoutBorders));
        }

        #endregion

        private static string SetLayoutName()
        {
            // The default name is the localized prefix followed by a 14-digit local timestamp, for
            // example the prefix plus 20240101123000.
            string name = ResourceDictionaryManager.GetResource("PlayList_Module", "模板") + DateTime.Now.ToString("yyyyMMddHHmmss");
            string resName = string.Empty;
            GeneralPromptBox generalPromptBox = new GeneralPromptBox
            {
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.CanResize,
                Width = Application.Current.MainWindow.ActualWidth,
                Height = Application.Current.MainWindow.ActualHeight,
            };
            if (generalPromptBox.DataContext is GeneralPromptBoxViewModel viewMoel)
            {
                viewMoel.Title = ResourceDictionaryManager.GetResource("Text_Savet_Layout", "保存布局");
                viewMoel.SecondTitle = ResourceDictionaryManager.GetResource("PlayList_LayoutName", "布局名称");
                viewMoel.SecondHeadVisibility = true;
                viewMoel.TextBoxText = name;
                // Only Confirm sets a name. Cancel, Close and Add all leave the empty string,
                // which callers get when nothing was confirmed.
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
                        case GeneralPromptBoxResultType.Close:
                        default:
                        case GeneralPromptBoxResultType.Add:
                            break;

                    }
                };
            }
            // ShowDialog blocks until the box closes, so resName already holds the callback's
            // result when it is returned.
            generalPromptBox.ShowDialog();
            return resName;
        }
        public void DeleteFromLayoutBorders(string name)
        {
            // Nothing is written when the name is not found. The layout file is rewritten only
            // after an actual removal.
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
            // Only the first template with a matching name is removed. The comparison is
            // case-sensitive and ordinal.
            for (int i = 0; i < CustomLayoutBorders.Count; i++)
            {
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
            AddLayoutBorderAction?.Invoke(item, false);
            // The whole remaining collection is serialised, so the file always mirrors
            // CustomLayoutBorders after a deletion.
            File.WriteAllText(CommonFolderHelper.LayoutBorderPath, iJsonConvert.SerializeObject(CustomLayoutBorders));
        }
        public ICommand BorderDrawCommand { get; set; }
        public void OnBorderDraw(object obj)
        {
            AddToLayoutBorders(SelectedSceneListItem);
            AfterLayoutBorderAction?.Invoke();
        }
        public void SubscribeEvent()
        {
            // The handler is dispatched on the main thread because it changes bound widget and
            // file-item properties.
            MessageCenter.Instance.Subscribe("PublishCheckMessage", OnCheckedWidgetContainerAction, false, System.Windows.Threading.DispatcherPriority.DataBind, MessageDispatchMode.MainThread);
        }
        private void OnCheckedWidgetContainerAction(object sender, MessageEventArgs message)
        {
            if (message.Data is not ObservableCollection<PageErrorData> errorInfos)
            {
                return;
            }
            foreach (var pageError in errorInfos)
            {
                // Only widget errors are handled. Other publish error types in the same message
                // are ignored.
                foreach (var errorInfo in pageError.Errors.Where(x => x.PublishErrorType == PublishErrorType.MediaNotExist))
                {
                    UpdateContainerErrorData(errorInfo);
                }
            }
        }
        private void UpdateContainerErrorData(ErrorContent errorInfo)
        {
            // isErrorRelated stays false while widget pictures and file flags are changed, and
            // becomes true again afterwards.
            isErrorRelated = false;
            // Only errors for the currently selected container are applied. With nothing selected,
            // the comparison against a null Uuid matches no entry.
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
                        widget.ShowPic = "/UI.Resource;component/Image/Light/Program/DeleteMedia.png";

                        var fileItem = FileItems.FirstOrDefault(n => n.FilePath == widgetErrorInfo.FilePath);
                        // A file item is marked missing only if the file is actually absent now.
                        // This check is made per widget error, not per page.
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
        /// A request is stale once any later LoadParams call has incremented _programLoadSequence,
        /// including the invalid-data early return.
        /// </summary>
        private static bool IsStaleProgramLoad(int requestSequence, int currentSequence)
            => requestSequence != currentSequence;

        /// <summary>缩略图必须截取「离开中」的界面；侧栏选中节目会先写入 _selectSceneIndex，截图目标仍为 index。</summary>
        private SceneData? ResolveThumbnailCaptureScene(int targetIndex, out int captureIndex)
        {
            captureIndex = targetIndex;
            // With no pages to index into, the currently selected scene is the only possible
            // capture target. It may itself be null.
            if (PlayListModel?.SceneItems == null || PlayListModel.SceneItems.Count == 0)
            {
                return SelectedSceneListItem;
            }

            // When the sidebar has already moved _selectSceneIndex to a different valid page, the
            // capture target is that page, which is the one being left. Otherwise the requested
            // index is used if it is in range.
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

            if (captureIndex >= 0 && captureIndex < PlayListModel.SceneItems.Count)
            {
                return PlayListModel.SceneItems[captureIndex];
            }

            // The result can still be null when both indices are out of range and nothing is
            // selected. The caller treats null as "no thumbnail".
            return SelectedSceneListItem;
        }

        private void LogThumbnailCaptureResolve(int targetIndex, int captureIndex, SceneData? captureScene)
        {
            NLogHelper.LogInfo(LogModuleType.ProgramPreview,
                $"LoadParamsAsync 缩略图目标解析 targetIndex={targetIndex} _selectSceneIndex={_selectSceneIndex} " +
                $"captureIndex={captureIndex} captureUuid={captureScene?.Uuid} selectedSceneUuid={SelectedSceneListItem?.Uuid} " +
                $"leavingPage={targetIndex != _selectSceneIndex}");
        }

        private void ScheduleProgramSwitchLoadSettled(int completedRequestSequence)
        {
            // Without an application dispatcher, the flag is cleared at once, but only by the
            // request that is still the latest.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                if (completedRequestSequence == Volatile.Read(ref _programLoadSequence))
                {
                    _programSwitchLoadInProgress = false;
                }

                return;
            }

            // ApplicationIdle defers clearing the in-progress flag until the bindings triggered by
            // the load have run. A newer request that started in the meantime keeps the flag set.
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

        public void LoadParams(PlayListData data, int index, Action action = null, Action sceneDataQtChanged = null)
        {
            isLoadRelated = false;
            HideTextEdit();
            // A playlist with no pages is accepted at any index. Only a non-empty list with an
            // index past its end is rejected.
            if (data == null || (data.SceneItems.Count > 0 && index >= data.SceneItems.Count))
            {
                NLogHelper.LogInfo(LogModuleType.ProgramPerfTiming,
                    $"[PerfTiming] PlayListEditVM LoadParams earlyReturn invalidData index={index} hasData={data != null}");
                NLogHelper.LogInfo(LogModuleType.ProgramPreview, "LoadParams data is null or index is out of range");
                // Clearing the debouncer and bumping the sequence makes any queued or in-flight
                // load stale, so it cannot repopulate the view after PlayListModel is set to null.
                _loadParamsDebouncer.Clear();
                Interlocked.Increment(ref _programLoadSequence);
                _programSwitchLoadInProgress = false;
                PlayListModel = null;
                return;
            }

            // The flag is set before the sequence is taken, so it stays true from the request
            // until the idle callback of the latest load.
            _programSwitchLoadInProgress = true;
            // The sequence number is captured here, before the debounce delay. A later call
            // supersedes this one even if this one's callback still runs.
            int myLoadSequence = Interlocked.Increment(ref _programLoadSequence);
            NLogHelper.LogInfo(LogModuleType.ProgramPerfTiming,
                $"[PerfTiming] PlayListEditVM LoadParams begin uuid={data.Uuid} index={index} loadSeq={myLoadSequence}");
            NLogHelper.LogDebug("节目测试：Debounce 开始");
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
                    // The result callback and the settle scheduling run even when LoadParamsAsync
                    // throws. isLoadRelated is restored only by the latest request.
                    resultCallback.Invoke();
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
            NLogHelper.LogInfo(LogModuleType.ProgramPerfTiming,
                $"[PerfTiming] PlayListEditVM LoadParamsAsync begin loadSeq={loadSequence} uuid={data?.Uuid ?? "-"} index={index}");
            try
            {
                // The awaited lock serialises thumbnail capture and page loads, so a slow capture
                // from one request finishes before the next request starts its own. Every return
                // inside this try still passes through the finally, so the lock is released on
                // each branch.
                await _loadParamsLock.WaitAsync();
                DateTime now = DateTime.UtcNow;
                if (SelectedSceneListItem != null && ScenePageScreenShotAction != null && PlayListModel != null)
                {
                    var captureScene = ResolveThumbnailCaptureScene(index, out var captureIndex);
                    if (captureScene == null)
                    {
                        NLogHelper.LogInfo(LogModuleType.ProgramPreview,
                            $"LoadParamsAsync 缩略图跳过：无截图目标 targetIndex={index} _selectSceneIndex={_selectSceneIndex} loadSeq={loadSequence}");
                        goto ContinueWithoutThumbnail;
                    }

                    string thumbnailPath = CommonFolderHelper.GetThumbnailPath($"{SelectedSceneListItem.Uuid}.jpg", PlayListModel.Uuid);
                    // The fast path avoids a second capture and the 500 ms wait when the previous
                    // capture was under 5 seconds ago and its file is already on disk. For
                    // example, with a capture at 10:00:00 and a switch at 10:00:03, the existing
                    // file is kept.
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

                    // The timestamp is updated only on the slow path. Fast-path loads therefore
                    // never extend the 5-second window.
                    _lastInvokeTime = now;
                    NLogHelper.LogInfo(LogModuleType.ProgramPreview,
                        $"LoadParamsAsync 分支=缩略图慢路径(截图+Delay500ms) Uuid={data?.Uuid} index={index} loadSeq={loadSequence} " +
                        $"传入data分辨率={data?.Width}x{data?.Height} path={thumbnailPath}");
                    NLogHelper.LogInfo(LogModuleType.ProgramPreview, "ScenePageScreenShotAction start:" + thumbnailPath);
                    // 截取当前场景的缩略图
                    ScenePageScreenShotAction(thumbnailPath);
                    // This gives the screenshot action time to write the file before the page is
                    // replaced. The sequence is read again afterwards because a newer LoadParams
                    // call may have started during the wait.
                    await Task.Delay(500);
                    if (IsStaleProgramLoad(loadSequence, Volatile.Read(ref _programLoadSequence)))
                    {
                        NLogHelper.LogDebug(
                            $"节目测试：LoadParamsImpl 已过期（缩略图延迟后），跳过 request={loadSequence} current={Volatile.Read(ref _programLoadSequence)}");
                        return;
                    }

                    if (data != null)
                    {
                        // The playlist may have been deleted during the delay. In that case the
                        // load stops without calling LoadParamsImpl.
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
            ContinueWithoutThumbnail:;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.ProgramPreview, "LoadParamsAsync Exception ", ex);
            }
            finally
            {
                _loadParamsLock.Release();
            }

            // 如果没有缩略图且未过期，直接执行
            if (!IsStaleProgramLoad(loadSequence, Volatile.Read(ref _programLoadSequence)))
            {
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
        public void LoadPlayListName(string uuid, string name)
        {
            if (this.PlayListModel != null && this.PlayListModel.Uuid == uuid)
            {
                this.PlayListModel.Name = name;
            }
        }

        public void LoadParamsImpl(PlayListData? data, int index, System.Action? sceneDataChanged = null, Action? sceneDataQtChanged = null)
        {
            string outcome = "ok";
            string planUuidLog = data?.Uuid ?? "-";
            NLogHelper.LogInfo(LogModuleType.Common, $"[PerfTiming] PlayListEditVM LoadParamsImpl begin uuid={planUuidLog} index={index}");
            try
            {
                // A null playlist clears the selection, resets both tab indexes to 0 and disposes
                // every preview, then returns; the finally still reports end with outcome
                // dataNull.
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

                _selectSceneIndex = index;

                // 添加调试日志：打印分辨率
                NLogHelper.LogDebug(LogModuleType.ProgramEditMessage, $"分辨率闪烁: LoadParamsImpl 加载节目，playListData={(data != null ? $"{data.Uuid}({data.Width}x{data.Height})" : "null")}，DeviceModel={(DeviceModel != null ? $"{DeviceModel.Sn}({DeviceModel.Width}x{DeviceModel.Height})" : "null")}");
                PlayListModel = data;
                ProgramType = PlayListModel.ProgramType;
                // 库中已有该节目时以库数据为准，仅记录与传入对象的分辨率差异
                var dbPlayListCommit = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(PlayListModel.Uuid);
                if (dbPlayListCommit != null)
                {
                    // A size difference above 0.01 in either dimension only logs a warning; it
                    // never stops the load or changes which object wins.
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

                    // The stored playlist replaces the passed-in object, so later steps work on
                    // the stored copy; the passed-in data is only compared against it above and is
                    // not merged.
                    PlayListModel = dbPlayListCommit;
                    ProgramType = PlayListModel.ProgramType;
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.ProgramEditMessage,
                        "LoadParamsImpl GetPlayListDataByUuid 返回 null，不合并库数据 Uuid=" + data?.Uuid);
                }

                NLogHelper.LogInfo(LogModuleType.ProgramEditMessage, $"LoadParamsImpl 合并后 PlayListModel 分辨率={PlayListModel.Width}x{PlayListModel.Height} 设备={(DeviceModel != null ? $"{DeviceModel.Width}x{DeviceModel.Height}" : "null")}");
                // A null callback keeps the one stored by an earlier call instead of clearing it.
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
                // An index at or past the page count leaves scData null, and InitSceneData is then
                // called with no scene.
                if (playListModel != null && index < playListModel.SceneItems.Count)
                {
                    scData = playListModel.SceneItems[index];
                }
                // The preview is told initialization started; the outer finally always sends
                // false, including on the early return and on exceptions.
                OnInitPreviewAction?.Invoke(true);
                // Raised around InitSceneData so property-change handlers that check this flag can
                // tell a scene load apart from a user edit; the finally clears it even when
                // InitSceneData throws.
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
                    WidContainerSettingControlViewModel.SetSelectedPage(scData.Uuid);
                }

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
                    var defaultThumbnail = $"{SelectedSceneListItem!.Uuid}.jpg";
                    // The thumbnail is forced back to the page's own name and path under this
                    // playlist, so a page never keeps pointing at another page's image.
                    if (currentThumbnail != defaultThumbnail)
                    {
                        // 先恢复为 {Uuid}.jpg（不复用共享缩略图）
                        SelectedSceneListItem!.Thumbnail = $"{SelectedSceneListItem!.Uuid}.jpg";
                        SelectedSceneListItem!.Thumbpath = CommonFolderHelper.GetThumbnailPath(SelectedSceneListItem!.Thumbnail, PlayListModel.Uuid);
                    }
                }

                UpdateJtProgramProtocol();

                // 更新试播按钮可见性，根据试播状态刷新
                UpdateTaskRunningVisibility();

                // Reset on every successful load so a custom layout from the previous playlist
                // does not carry over.
                IsUserCustomerLayout = false;
                RaisePropertyChanged(nameof(ClearIsEnabled));
            }
            finally
            {
                OnInitPreviewAction?.Invoke(false);
                var planUuidLogEnd = PlayListModel?.Uuid ?? data?.Uuid ?? "-";
                NLogHelper.LogInfo(LogModuleType.Common, $"[PerfTiming] PlayListEditVM LoadParamsImpl end outcome={outcome} uuid={planUuidLogEnd} index={index}");
            }
        }

        public Action<bool>? OnInitPreviewAction { get; set; }

        private void InitSceneData(SceneData? scData, bool addPreview = true)
        {
            InitSceneDataImpl(scData, addPreview);
        }

        private void SelectedSceneListItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(SelectedSceneListItem.Duration):
                        // Guards against re-entry: SetJtProgramWidgetDuration and SaveData run
                        // inside this case and can raise Duration again on the same item; a nested
                        // Duration change returns here instead of saving again.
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

                            SetJtProgramWidgetDuration();
                            SaveData(true, false);
                            RaisePropertyChanged(nameof(SelectedSceneListItem));
                            PlayListModel?.NotifyTotalDurationChanged();

                            NLogHelper.LogInfo(LogModuleType.ProgramEditMessage,
                                $"播放时长：用户手动修改Duration完成 - 页面: {pageName} (UUID: {pageUuid}), Duration已保存: {userSetDuration}ms");
                        }
                        finally
                        {
                            _isDurationChanging = false;
                        }
                        break;

                    // Duration and CalculatedDuration are left as they are; the repeat count only
                    // changes the total, which is notified after the flag is cleared.
                    case nameof(SelectedSceneListItem.RepeatCount):
                        // 用户手动修改页面次数：Duration 和 CalculatedDuration 保持不变
                        if (SelectedSceneListItem != null)
                        {
                            var repeatCount = SelectedSceneListItem.RepeatCount;

                            NLogHelper.LogInfo(LogModuleType.ProgramEditMessage,
                                $"播放时长：页面次数变更 - 页面 {SelectedSceneListItem.Page?.Name} (UUID: {SelectedSceneListItem.Uuid}) " +
                                $"页面次数已修改为: {repeatCount}，保持 CalculatedDuration 不变（不重新计算）");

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
                            // sender is the item that raised the event, so this reads the rule it
                            // has now; the value logged as the old rule is the same as the current
                            // one.
                            var oldRules = e.PropertyName == nameof(SelectedSceneListItem.Rules) && sender is SceneData oldSD ? oldSD.Rules : null;

                            // 如果用户选择按时长播放，但设备不支持单页面时长，需要转换为支持的播放模式
                            if (!string.IsNullOrWhiteSpace(currentRule) && currentRule.ToUpper() == "DURATION")
                            {
                                var convertedRule = Core.Program.Utils.ConvertRuleForDevice(currentRule, IsSupportPageDuration);
                                if (convertedRule != currentRule)
                                {
                                    NLogHelper.LogDebug(LogModuleType.ProgramEditMessage,
                                        $"播放规则：用户选择按时长播放，根据IsSupportPageDuration({IsSupportPageDuration})转换规则: {currentRule} -> {convertedRule}");
                                    currentRule = convertedRule;
                                    // Writing Rules here raises this same event again for the
                                    // converted value; that nested pass saves it once more before
                                    // this pass goes on.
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
                // Exceptions are logged and swallowed so a failed save never propagates out of the
                // property-changed event.
                NLogHelper.LogError(LogModuleType.ProgramEditMessage, "SelectedSceneListItemPropertyChanged", ex);
            }
        }

        private void SetJtProgramWidgetDuration()
        {
            // Runs only for JT programs with a page selected; other program types keep their own
            // widget durations.
            if (playListModel != null && playListModel.ProgramType.IsJtProgram() && SelectedSceneListItem != null)
            {
                for (int i = 0; i < SelectedSceneListItem.Page.WidgetContainers.Count; i++)
                {
                    foreach (var widgetData in SelectedSceneListItem.Page.WidgetContainers[i].Contents.Widgets)
                    {
                        // A missing page duration falls back to 10000 ms, so every widget on the
                        // page gets the page duration, for example a null Duration gives 10000 on
                        // each widget.
                        widgetData.Duration = SelectedSceneListItem.Duration ?? 10000;
                        // Widgets with no preview loaded still get their Duration set above; only
                        // the preview timing is skipped.
                        var widgetPreviewBase = PreviewManager.Instance.GetWidgetPreview(widgetData.Uuid.ToString());

                        if (widgetPreviewBase != null)
                        {
                            SetJtTextDuration(widgetData, widgetPreviewBase, SelectedSceneListItem.Duration ?? 10000);
                        }
                    }
                }
            }
        }


        private void SetJtTextDuration(WidgetData widget, WidgetPreviewBase widgetPreviewBase, long duration)
        {
            // Widget type is compared by enum name string, so only widgets whose Type equals
            // "RichText" take the audio check.
            if (widget.Type == Brireria.Core.Program.Models.Enums.MediaTypeEnum.RICH_TEXT.ToString())
            {
                //检查是否有音频 AudioAttribute
                var media = widget.GetMetadata<Brireria.Core.Program.Models.JsonModel.RichText.RichTextInfo>();
                if (media != null)
                {
                    // A rich-text widget with audio enabled gets a fixed 600000 ms (600 s) preview
                    // duration and ignores the page value.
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

        #region 通用
        private void InitSceneDataImpl(SceneData scData, bool addPreview = true)
        {
            string branch = "normal";
            int sceneWidgetCount = scData?.Page?.WidgetContainers?.Count ?? 0;
            string pageUuid = scData?.Uuid.ToString() ?? "-";
            NLogHelper.LogInfo(LogModuleType.Content, $"[PerfTiming] PlayListEditVM InitSceneDataImpl begin uuid={pageUuid} addPreview={addPreview} widgetCount={sceneWidgetCount}");
            NLogHelper.LogInfo(LogModuleType.ScreenSwitch, $"切换场景InitSceneDataImpl {scData?.Uuid} - {scData?.Page?.Name}");
            SelectedSceneListItem = scData;
            
            // 确保Rules属性有默认值（如果为空）
            if (SelectedSceneListItem != null)
            {
                // 显式移除旧订阅，再添加新订阅（防止重复注册和场景切换后订阅失效）
                SelectedSceneListItem.PropertyChanged -= SelectedSceneListItemPropertyChanged;
                SelectedSceneListItem.PropertyChanged += SelectedSceneListItemPropertyChanged;
                
                // A page whose Rules value is empty, or is neither a times rule nor a duration
                // rule, is reset to play by count ("TIMES"). Every page shown in the editor
                // therefore leaves this method with a rule it can use.
                if (string.IsNullOrWhiteSpace(SelectedSceneListItem.Rules) || 
                    (!Utils.IsTimesRule(SelectedSceneListItem.Rules) && 
                     !Utils.IsDurationRule(SelectedSceneListItem.Rules)))
                {
                    string defaultRule = "TIMES"; // 默认为按次播放
                    NLogHelper.LogInfo(LogModuleType.ScreenSwitch, 
                        $"播放规则：页面 {SelectedSceneListItem.Page?.Name} (UUID: {SelectedSceneListItem.Uuid}) Rules 为空或无效，设置默认值: {defaultRule}");
                    SelectedSceneListItem.Rules = defaultRule;
                }
            }

            NLogHelper.LogInfo($"InitSceneDataImpl InitQtAction {InitQtAction}");
            InitQtAction?.Invoke();
            // JT programs allow only one widget per container; other program types are capped at
            // 999.
            RtPreviewDll.SetContainerMaxWidget(ProgramType.IsJtProgram() ? 1 : 999);

            if (addPreview)
            {
                // All previews are disposed before the page's containers are rebuilt. Without
                // this, previews from the previous page would stay alive next to the new ones.
                PreviewManager.Instance.DisposeAll();
            }

            if (scData == null)
            {
                ProgramRealTimeCheck();
                branch = "scDataNull";
                NLogHelper.LogInfo(LogModuleType.Content, $"[PerfTiming] PlayListEditVM InitSceneDataImpl end branch={branch} uuid={pageUuid} addPreview={addPreview} widgetCount={sceneWidgetCount}");
                return;
            }

            foreach (WidgetContainerData container in scData.Page.WidgetContainers)
            {
                try
                {
                    if (addPreview)
                    {
                        AddWidgetContainerPreview(container, false, true, false);
                    }
                }
                catch (IOException ex)
                {
                    NLogHelper.LogError(LogModuleType.Program, "初始化节目失败!", ex);
                }
            }

            if (addPreview && scData.Page?.WidgetContainers is not null)
            {
                // Layout callbacks are wired only when previews were built. Without previews,
                // RaiseDragHelperAndSelectImage would have no preview widget to move.
                foreach (var container in scData.Page.WidgetContainers.Where(container => container.Layout is not null))
                {
                    container.Layout.CallBack = RaiseDragHelperAndSelectImage;
                }
            }

            // Both branches select the first container. This one requires a non-empty list and a
            // first Uuid; the other also copes with a null page or list, where the selection
            // becomes null.
            if (scData.Page.WidgetContainers.Count != 0 && scData.Page?.WidgetContainers[0]?.Uuid != null)
            {
                ContainerSelected = scData.Page.WidgetContainers.FirstOrDefault();
                UpdateContainerSelectedScreenSize();
                SelectedWidgetItem = ContainerSelected?.Contents.Widgets.FirstOrDefault();
            }
            else
            {
                ContainerSelected = scData.Page?.WidgetContainers?.FirstOrDefault();
                UpdateContainerSelectedScreenSize();
                SelectedWidgetItem = ContainerSelected?.Contents?.Widgets?.FirstOrDefault();
            }

            ProgramRealTimeCheck();
            // The branch label is only used in the timing log. It repeats the condition used above
            // for selecting the first container.
            branch = scData.Page.WidgetContainers.Count == 0
                || scData.Page?.WidgetContainers[0]?.Uuid == null
                ? "emptyOrDefaultFirstWidget"
                : "normal";
            NLogHelper.LogInfo(LogModuleType.Content, $"[PerfTiming] PlayListEditVM InitSceneDataImpl end branch={branch} uuid={pageUuid} addPreview={addPreview} widgetCount={sceneWidgetCount}");
        }
        #endregion
        #region 当用户点击模版中的一个时
        public ICommand AddMediaToEditArea { get; set; }
        private void OnAddMediaToEditArea(object obj)
        {
            if (SelectedSceneListItem == null
                || obj == null
                || obj.ToString() == null
                || !obj.ToString().Contains(','))
            {
                return;
            }

            var arr = obj.ToString().Split(',');

            if (arr.Length < 2 || !int.TryParse(arr[1], out var index))
            {
                return;
            }

            var borderModel = GetSelectLayoutBorder(arr, index);

            if (SelectedSceneListItem.Page.WidgetContainers is not null
                && SelectedSceneListItem.Page.WidgetContainers.Count > 0)
            {
                var widgetList = SelectedSceneListItem.Page.WidgetContainers.ToList();

                // The confirmation dialog appears only if some container already holds widgets. A
                // layout made only of empty windows is replaced without asking.
                if (widgetList.Exists(r => r.Contents.Widgets.Count > 0))
                {
                    var replaceTips = ShowReplaceLayoutDialog();
                    if (!replaceTips)
                    {
                        return;
                    }
                }

            }
            PreviewManager.Instance.DisposeAll();
            // The containers are cleared even when no layout was found. In that case the page ends
            // up with no windows, and line 201 then marks it as a user custom layout.
            SelectedSceneListItem.Page.WidgetContainers.Clear();
            if (borderModel?.LayoutBorders != null)
            {
                foreach (var border in borderModel.LayoutBorders)
                {
                    AddWidgetConToEditArea(SelectedSceneListItem, MediaTypeEnum.None, null, -1, true, border);
                }
            }
            SetFirstConSelected();
            // The custom-layout flag is true exactly when no window could be selected, which means
            // the chosen layout produced no containers.
            IsUserCustomerLayout = containerSelected == null;

            SaveData(true, false);
            SelectedTabIndex = 0;
            ProgramRealTimeCheck();
        }
        private static bool ShowReplaceLayoutDialog()
        {
            var dialogWindow = new DialogWindow(true);
            // The result starts as true. If the DataContext is not a DialogBoxViewModel, or the
            // dialog closes without either callback running, the layout is still replaced.
            bool result = true;
            if (dialogWindow.DataContext is DialogBoxViewModel)
            {
                //替换布局以下信息
                (dialogWindow.DataContext as DialogBoxViewModel).SetDialogType(DialogType.Cover,
                    ResourceDictionaryManager.GetResource("PlayList_ChangeLayoutTips"));
                (dialogWindow.DataContext as DialogBoxViewModel).ContentTip = "";
                (dialogWindow.DataContext as DialogBoxViewModel).TipsVisibility = Visibility.Visible;
                (dialogWindow.DataContext as DialogBoxViewModel).ConfirmCallback = () =>
                {
                    result = true;
                };
                (dialogWindow.DataContext as DialogBoxViewModel).CancelCallback = () =>
                {
                    result = false;
                };
                dialogWindow.ShowDialog();
            }

            return result;
        }
        private LayoutBorderModel GetSelectLayoutBorder(string[] arr, int index)
        {
            LayoutBorderModel borderModel = null;
            // The command argument is "true,index" for a preset layout, or "false,index,name" for
            // a custom layout. For a preset, index must be a valid position in
            // DefautLayoutBorders.
            if ("true".Equals(arr[0]))
            {
                borderModel = DefautLayoutBorders[index];
            }
            else
            {
                // A custom layout is looked up only by its name in the third field. Without that
                // field, the method switches back to the first tab and returns null.
                if (!(arr.Count() >= 3))
                {
                    SelectedTabIndex = 0;
                    return borderModel;
                }
                // If no custom layout has that name, the result is null and no windows are
                // created.
                borderModel = CustomLayoutBorders.FirstOrDefault(r => r.Name.Equals(arr[2]));

            }
            return borderModel;
        }
        private void SetFirstConSelected()
        {
            var containerList= SelectedSceneListItem?.Page?.WidgetContainers;
            if (containerList is not null
               && containerList.Count > 0)
            {
                // Only the first container is selected, and its preview is highlighted.
                var containerModel = containerList[0];
                string widConUuId = containerModel.Uuid.ToString();
                if (widConUuId != null)
                {
                    PreviewManager.Instance.GetContainerPreview(widConUuId)?.SetWidgetSelect(true);
                    ContainerSelected = containerModel;
                    UpdateContainerSelectedScreenSize();
                    // 选中第一个窗口后也触发时长重排（但不弹提示）
                    if (SelectedSceneListItem != null)
                    {
                        string pageName = SelectedSceneListItem?.Page?.Name ?? "未知页面";
                        Guid pageUuid = SelectedSceneListItem?.Uuid ?? Guid.Empty;
                        long? currentDuration = SelectedSceneListItem?.Duration;
                        NLogHelper.LogInfo(LogModuleType.ScreenSwitch, 
                            $"播放时长：选中第一个窗口 - 页面: {pageName} (UUID: {pageUuid}), 当前Duration: {currentDuration}ms");
                        // The page duration is recalculated after the first window is selected.
                        // This uses the calculation-only variant, so no prompt is shown.
                        Utils.RecalculatePageDurationCalcOnly(SelectedSceneListItem, ProgramType.IsJtProgram());
                    }
                }
            }
            else // 清除残留的ContainerSelected，防止修改为空白页后残留被选中状态
            {
                // Clearing the selection here stops a container from a previous layout staying
                // selected after the page becomes blank.
                ContainerSelected = null;
            }
        }
        /// <summary>
        /// 布局添加Widget容器到当前场景
        /// </summary>
        private void AddWidgetConToEditArea(SceneData sceneData, MediaTypeEnum obj,
            Layout layout = null, int zOrder = -1, bool addPreview = true, LayoutBorder border = null)
        {
            if (sceneData == null)
            {
                return;
            }

            if (SelectedSceneListItem != null)
            {
                if (SelectedSceneListItem?.Page.WidgetContainers is null
                    || SelectedSceneListItem?.Page.WidgetContainers.Count == 0)
                {
                    // An empty list is replaced by a new list as well, not only a null one.
                    SelectedSceneListItem.Page.WidgetContainers = [];
                }
            }
            // The enum goes through int and back, so WCtype always holds the enum name, such as
            // "None".
            var type = (MediaTypeEnum)Convert.ToInt32(obj);
            var widgetContainer = new WidgetContainerData
            {
                Uuid = Guid.NewGuid(),
                WCtype = type.ToString(),
                Name = ResourceDictionaryManager.GetResource("GeneralWindow"),
                ZOrder = zOrder == -1 ? GetZorderList() + 1 : zOrder
            };


            if (layout is null)
            {
                // The layout is filled in place on the container's existing Layout. If there is no
                // playlist model, it is left unchanged and the screen size below is set to 0.
                SetMediaLayout(widgetContainer.Layout, border);
            }
            else
            {
                widgetContainer.Layout = layout;
            }
            //给widget 设置长宽
            widgetContainer.Layout.screenHeight = playListModel?.Height ?? 0;
            widgetContainer.Layout.screenWidth = playListModel?.Width ?? 0;
            widgetContainer.Layout.CallBack = RaiseDragHelperAndSelectImage;

            AddWidgetContanerData(sceneData, widgetContainer);

            //WPF添加widget容器展示
            if (addPreview)
            {
                AddWidgetContainerPreview(widgetContainer, true, true);
            }
        }

        /// <summary>
        /// 添加Widget容器信息
        /// </summary>
        /// <param name="sceneData"></param>
        /// <param name="widgetContainer"></param>
        private static void AddWidgetContanerData(SceneData sceneData, WidgetContainerData widgetContainer)
        {
            if (sceneData == null)
            {
                return;
            }

            int containerCount = 0;
            // Digits are removed from the base name, and the new number is one more than the
            // highest number among names that contain that base. For example, "Window1" and
            // "Window3" give "Window4", and a matching name with no digits counts as 0. The
            // timeout limits each match to one second.
            var r = new Regex(@"\d+", RegexOptions.None, TimeSpan.FromSeconds(1));
            if (r.IsTryMatch(widgetContainer.Name))
            {
                widgetContainer.Name = widgetContainer.Name.Replace(r.Match(widgetContainer.Name).Value, "");
            }
            if (sceneData.Page.WidgetContainers.Count > 0)
            {
                if (sceneData.Page.WidgetContainers.Any(x => x.Name.Contains(widgetContainer.Name)))
                {
                    // Names that do not contain the base name count as 0, so they never raise the
                    // number.
                    containerCount = sceneData.Page.WidgetContainers.Max(x => x.Name.Contains(widgetContainer.Name) ?
                   (r.Match(x.Name).Value == "" ? 0 : Convert.ToInt32(r.Match(x.Name).Value)) : 0);
                    widgetContainer.Name += (containerCount + 1).ToString();
                }
                else
                {
                    widgetContainer.Name += 1.ToString();
                }
            }
            else
            {
                widgetContainer.Name += 1.ToString();
            }

            sceneData.Page.WidgetContainers.Add(widgetContainer);
        }

        private int GetZorderList()
        {
            List<int> zorderList = [];
            if (SelectedSceneListItem?.Page != null)
            {
                // A null container counts as ZOrder 0.
                var localZorderList = SelectedSceneListItem.Page.WidgetContainers.Select(x => x?.ZOrder ?? 0).ToList();

                zorderList.TryAddAll(localZorderList);
            }
            if (zorderList.Count == 0)
            {
                return 0;
            }
            return zorderList.Max();
        }

        /// <summary>
        /// 设置布局
        /// </summary>
        /// <param name="layout"></param>
        ///   <param name="border"></param>
        private void SetMediaLayout(Brireria.Core.Program.Models.JsonModel.Layout layout, LayoutBorder border)
        {
            if (playListModel == null)
            {
                return;
            }

            layout.screenHeight = playListModel.Height;
            layout.screenWidth = playListModel.Width;
            // Percentages become pixels, with truncation toward zero. For example, PercentX 25 on
            // a 1920-wide screen gives 480, and PercentWidth 33.3 gives 639.
            layout.x = ((int)(border.PercentX * playListModel.Width / 100d)).ToString();
            layout.y = ((int)(border.PercentY * playListModel.Height / 100d)).ToString();
            layout.width = ((int)(border.PercentWidth * playListModel.Width / 100d)).ToString();
            layout.height = ((int)(border.PercentHeight * playListModel.Height / 100d)).ToString();

            //保证布局，大于显示屏，不会溢出
            layout.XMax = Convert.ToInt32((layout.screenWidth - Convert.ToInt32(layout.width)));
            layout.YMax = Convert.ToInt32((layout.screenHeight - Convert.ToInt32(layout.height)));
            layout.WMax = Convert.ToInt32((layout.screenWidth - 0));
            layout.HMax = Convert.ToInt32((layout.screenHeight - 0));
        }
        #endregion
        #region 节目编辑窗口预览区显示
        private void UpdateContainerSelectedScreenSize()
        {
            if (ContainerSelected?.Layout is not null && playListModel is not null)
            {
                ContainerSelected.Layout.screenHeight = playListModel.Height;
                ContainerSelected.Layout.screenWidth = playListModel.Width;
            }
        }
        /// <summary>
        /// 当SDK中的容器被选择时触发
        /// </summary>
        /// <param name="selectWidgetContainerId"></param>
        /// <param name="selectWidgetId"></param>
        public void OnSelectWidget(string selectWidgetContainerId, string selectWidgetId)
        {
            if (ContainerSelected == null && string.IsNullOrEmpty(selectWidgetContainerId))
            {
                return;
            }

            // isSelectRelated is false while the selection is being switched, and is set back to
            // true only at the end. Handlers that check it can then ignore the intermediate
            // changes.
            isSelectRelated = false;

            // 1. 处理当前选中的容器：如果是旧容器，恢复其预览并取消选中
            if (ContainerSelected != null)
            {
                // When a different container is clicked, the old one's preview is restarted before
                // the selection is cleared.
                if (ContainerSelected.Uuid.ToString() != selectWidgetContainerId)
                {
                    var previewOld = PreviewManager.Instance.GetContainerPreview(ContainerSelected.Uuid.ToString());
                    previewOld?.StartPreview();

                    ContainerSelected = null;
                }
            }

            // 2. 处理新容器：查找并设置为当前选中
            if (SelectedSceneListItem != null)
            {
                var wConSelected = SelectedSceneListItem.Page.WidgetContainers.FirstOrDefault(x =>
                    x.Uuid.ToString() == selectWidgetContainerId ||
                    selectWidgetContainerId == Marshal.PtrToStringAnsi(x.WinId));

                if (wConSelected != null)
                {
                    ContainerSelected = wConSelected;
                    UpdateContainerSelectedScreenSize();
                    SelectedWidgetItem = ContainerSelected.Contents.Widgets.FirstOrDefault(x =>
                        x.Uuid.ToString() == selectWidgetId) ?? ContainerSelected.Contents.Widgets.FirstOrDefault();
                    GetJtProtocolModels();
                }
            }

            // If nothing is selected, the cached height falls back to 0.
            _conHeight = ContainerSelected?.Layout.heightNum ?? 0;

            ProgramRealTimeCheck();

            isSelectRelated = true;
        }



        /// <summary>
        /// 在检查器列表的当前项发生改变时触发
        /// </summary>
        /// <param name="id"></param>
        public void OnCurrentWidgetChanged(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                _ = ContainerSelected;
            }
        }

        /// <summary>
        /// 双击控件，触发全屏操作
        /// </summary>
        public void OnWidgetDoubleClick(string selectedWidgetId)
        {
            if (playListModel is null)
            {
                return;
            }
            if (CurrentControl?.DataContext is WidgetPropertyBaseViewModel w)
            {
                // Database, table and text properties handle a double click themselves. Every
                // other widget is stretched to fill the whole screen.
                if (w is DataBasePropertyControlViewModel
                    || w is TablePropertyControlViewModel
                    || w is Brireria.UI.Program.ViewModel.RightProperty.Text.TextPropertyBaseViewModel)
                {
                    (w).OnWidgetDoubleClick();
                    return;
                }
            }

            // Full screen means position 0,0 with the playlist's width and height.
            SetSelectWidgetContainerLayout(0, 0, (int)playListModel.Width, (int)playListModel.Height);
            OnContainerLayoutHeightPropertyChanged((int)playListModel.Height);
        }
        /// <summary>
        /// 拖拽 图片选中
        /// </summary>
        private void RaiseDragHelperAndSelectImage(string Type, int Value)
        {
            //WPF 添加布局的处理
            MediaWidgetBase containWidget = null;
            if (ContainerSelected?.Layout == null)
            {
                return;
            }
            containWidget = PreviewManager.Instance.GetContainerPreview(ContainerSelected.Uuid.ToString());
            Layout layout = ContainerSelected.Layout;

            // While a drag is in progress, nothing is applied to the preview and nothing is saved.
            if (IsDruging)
            {
                return;
            }

            // The property name is matched without regard to case. An unknown name changes no
            // preview but still saves.
            switch (Type.ToUpper())
            {
                case "X":
                    containWidget?.SetWidgetX((float)layout.xNum);
                    break;
                case "Y":
                    containWidget?.SetWidgetY((float)layout.yNum);
                    break;
                case "W":
                    containWidget?.SetWidgetWidth((float)layout.widthNum);
                    break;
                case "H":
                    containWidget?.SetWidgetHeight((float)layout.heightNum);
                    break;
            }
            //保存数据，发送QT
            SaveData(true, false);
        }
        #endregion
        /// <summary>
        /// 添加到widget源文件
        /// </summary>
        private void AddWidgetPreview(nint containerId, WidgetData widget, bool isSelect = false, bool isCreate = true)
        {
            WidgetPreviewBase widgetPreview = null;

            // If parsing fails, mtype takes the enum's default value. A type with no case below
            // creates no preview and registers nothing.
            Enum.TryParse(widget.Type, out MediaTypeEnum mtype);
            switch (mtype)
            {
                case MediaTypeEnum.PICTURE:
                    {
                        widgetPreview = new PictureWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.VIDEO:
                    {
                        widgetPreview = new VideoThumbWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.GIF:
                    {
                        widgetPreview = new GifWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.RT_MEDIA:
                    {
                        widgetPreview = new RealTimeWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.SIMPLE_WEATHER:
                    {
                        widgetPreview = new SimpleWeatherWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.RICH_TEXT:
                    {
                        // JT programs use their own text preview.
                        widgetPreview = IsJtProgram ?
                            new JtTextWidgetPreview(containerId, widget, isCreate) :
                            new TextWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.OfficeControl:
                    {
                        widgetPreview = new DocumentWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.COLORFUL_TEXT:
                    {
                        widgetPreview = new ColorTextWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.HTML:
                    {
                        widgetPreview = new HtmlWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.HDMI:
                    {
                        widgetPreview = new HdmiWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.STREAM_MEDIA:
                    {
                        widgetPreview = new StreamMediaWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.SIMPLE_RSS:
                    {
                        widgetPreview = new RssWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.COUNT_DOWNER:
                    {
                        widgetPreview = new CountdownWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.TABLE:
                    {
                        widgetPreview = new TableWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.DATABASE:
                    {
                        widgetPreview = new DataBaseWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.ANALOG_CLOCK:
                    {
                        widgetPreview = new AnalogClockWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.DIGITAL_CLOCK:
                    {
                        widgetPreview = new DigitalClockWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.COUNT_TIMER:
                    {
                        widgetPreview = new TimerMediaWidgetPreview(containerId, widget, isCreate);
                        break;
                    }

            }

            if (widgetPreview != null)
            {
                // The preview is registered under the widget's Uuid string. It can only be
                // selected after it has been created.
                PreviewManager.Instance.AddWidgetPreview(widget.Uuid.ToString(), widgetPreview);
                if (isSelect)
                {
                    widgetPreview.SetWidgetSelect(true);
                }
            }

        }

        private void MediumTabControlChanged(object parameter)
        {
            //媒体面板
            if (SelectedTabIndex == 9)
            {
                // Tab 9 shows the layout header and tab 0 the medium header. Any other tab hides
                // both.
                MediumHeaderVisibility = false;
                LayoutHeaderVisibility = true;
            }
            else if (SelectedTabIndex == 0)   //布局面板
            {
                MediumHeaderVisibility = true;
                LayoutHeaderVisibility = false;
            }
            else
            {
                MediumHeaderVisibility = false;
                LayoutHeaderVisibility = false;
            }

            if (parameter is TabControl selectedTabControl)
            {
                // Switching tabs refreshes the list of the newly shown widget panel.
                if (selectedTabControl.SelectedContent is FileDragUserControl control)
                {
                    if (control.With(it => it.DataContext as AbsTabWidgetListControlViewModel) is
                        { } viewModel)
                    {
                        viewModel.OnRefreshList();
                    }
                }
            }
        }

        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            if (model is not TreeDeviceItemModel treeDeviceItem)
                return;

            // 过滤新发现无需处理的设备
            if (treeDeviceItem.Status == DeviceStatus.IPNotSet || treeDeviceItem.Status == DeviceStatus.IpWaiting)
                return;

            // 提取设备切换判断和抑制逻辑
            bool isDeviceChanged = _deviceModel?.Sn != treeDeviceItem.DeviceModel.Sn;
            // Only a real change of serial number logs the switch and re-runs the super-wide
            // check. Re-selecting the same device just refreshes the feature flags below.
            if (isDeviceChanged)
            {
                NLogHelper.LogDebug(LogModuleType.DeviceConnection,
                    $"分辨率闪烁: 设备切换开始，从设备 {(_deviceModel != null ? $"{_deviceModel.Sn}({_deviceModel.Width}x{_deviceModel.Height})" : "null")} 切换到 {treeDeviceItem.DeviceModel.Sn}({treeDeviceItem.DeviceModel.Width}x{treeDeviceItem.DeviceModel.Height})");
                CheckIsSuperWideProgram(treeDeviceItem.DeviceModel);
            }

            // While this flag is set, saves triggered by the property changes below must not
            // rewrite the device-to-program relation. It is cleared in the finally block, so an
            // exception cannot leave it stuck on.
            if (isDeviceChanged)
                _suppressDeviceRelatedProgramOnSave = true;

            try
            {
                // The device field is assigned before the feature checks and before
                // ProgramRealTimeCheck, so everything below reads the newly selected device.
                _deviceModel = treeDeviceItem.DeviceModel;

                // 设备特性配置
                if (DeviceModelExtension.GetIsSupportProtocolDebugging(treeDeviceItem.DeviceModel))
                {
                    // Protocol-debugging devices switch the editor into JT mode, and the AI agent
                    // window is closed for them.
                    IsJT = true;
                    IsJtProgram = true;
                    aiAgentWindow?.Close();
                }
                else
                {
                    IsJT = false;
                    IsJtProgram = false;
                }
                IsHDMIInSupport = DeviceModelExtension.IsHDMIInSupport(treeDeviceItem.DeviceModel);
                IsEnvironmentMediaSupport = DeviceModelExtension.IsEnvironmentMediaSupport(treeDeviceItem.DeviceModel);
                // A device without config info is treated as not supporting page duration.
                if (_deviceModel?.SFConfig?.ConfigInfo != null)
                {
                    IsSupportPageDuration = _deviceModel.SFConfig.ConfigInfo.PlayManager.IsSupportPageDuration;
                }
                else
                {
                    IsSupportPageDuration = false;
                }

                if (CurrentControl is { } ctrl)
                    if (ctrl.DataContext is WidgetPropertyBaseViewModel dataContext)
                    {
                        dataContext.OnSetDeviceModel(DeviceModel);
                    }

                ProgramRealTimeCheck();
                // Every device switch returns to the first tab.
                SelectedTabIndex = 0;
                RaisePropertyChanged(nameof(ClearIsEnabled));
                if (isDeviceChanged)
                    DeviceChangedForAiWatermarkPreview?.Invoke();
            }
            finally
            {
                if (isDeviceChanged)
                    _suppressDeviceRelatedProgramOnSave = false;
            }
        }

        public ObservableCollection<WidgetMediaStore> FileItems
        {
            get => _fileItems;
            set
            {
                _fileItems = value;
                // The drag and drop handlers share this same collection, so replacing it must go
                // through this setter.
                MediumDropHandler.AllFileItems = _fileItems;
                MediumDragHandler.AllFileItems = _fileItems;
                RaisePropertyChanged(nameof(FileItems));
            }
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;
                    RaisePropertyChanged(nameof(SelectedTabIndex));
                }
            }
        }

        public int SelectedPropertySettingIndex
        {
            get => _selectedPropertySettingIndex;
            set
            {
                if (_selectedPropertySettingIndex != value)
                {
                    var oldValue = _selectedPropertySettingIndex;
                    _selectedPropertySettingIndex = value;
                    RaisePropertyChanged(nameof(SelectedPropertySettingIndex));

                    // Tracking fires only on a real change of tab, and only once the program has a
                    // name.
                    if (!string.IsNullOrWhiteSpace(PlayListModel?.Name))
                    {
                        if (value == 0 && oldValue != 0)
                        {
                            TrackMediaEdit(MediaTypeManagerOperationType.ClickPropertyTab);
                        }
                        else if (value == 1 && oldValue != 1)
                        {
                            TrackMediaEdit(MediaTypeManagerOperationType.ClickPropertyTab);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 选择节目列表时，切换tab
        /// </summary>
        public ICommand TabSelectionChangedCommand
        {
            get
            {
                if (tabSelectionChangedCommand == null)
                {
                    tabSelectionChangedCommand = new DelegateCommand<object>(MediumTabControlChanged);
                }
                return tabSelectionChangedCommand;
            }
        }

        /// <summary>
        /// 发布节目
        /// </summary>
        public ICommand PublishCommand
        {
            get
            {
                if (publishCommand == null)
                {
                    publishCommand = new DelegateCommand<object>(OnPublishCommand);
                }
                return publishCommand;
            }
        }
        /// <summary>
        /// 批量发布节目
        /// </summary>
        public ICommand BatchPublishCommand
        {
            get
            {
                if (batchPublishCommand == null)
                {
                    batchPublishCommand = new DelegateCommand<object>(OnBatchPublishCommand);
                }
                return batchPublishCommand;
            }
        }

        //编辑区被动截图
        public async Task OnScreenShot()
        {
            if (SelectedSceneListItem != null &&
                ScenePageScreenShotAction != null &&
                PlayListModel != null)
            {
                var path = CommonFolderHelper.GetThumbnailPath($"{SelectedSceneListItem.Uuid}.jpg", PlayListModel.Uuid);
                ScenePageScreenShotAction(path);
                // The fixed wait gives the screenshot action time to write the thumbnail before
                // callers go on to publish, which is why both publish paths await this method
                // first.
                await Task.Delay(160);
                NLogHelper.LogInfo(LogModuleType.DeviceConnection, $"ScenePageScreenShotAction task await:{path}");
            }
        }
        private void OnPublishCommand(object obj)
        {
            // Offline or unknown devices go to login instead of publishing.
            if (_deviceModel.Status == DeviceStatus.Offline || DeviceModel.Status == DeviceStatus.OnlineNotLogged)
            {
                LoginAction?.Invoke();
            }
            else if(PlayListModel != null)
            {
                OnPublishCommand(PlayListModel);
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.File,"PlayListModel is null");
                return;
            }
        }

        private async void OnPublishCommand(PlayListData playListData)
        {
            if (SelectedTreeItemModel == null)
            {
                return;
            }

            DeviceModel deviceModel = SelectedTreeItemModel?.DeviceModel;
            if (deviceModel == null)
            {
                return;
            }
            ClearRelatedProgramsAction?.Invoke();
            TopSelectedRelatedProgramAction?.Invoke(playListData.Uuid);
            NLogHelper.LogDebug(LogModuleType.DeviceConnection, "发布节目，更新关联关系Sn" + deviceModel.Sn + ", Uuid=" + playListData.Uuid);
            // The device-to-program relation is written before publishing, with the published
            // program moved to the top of the related list.
            NormalSingleton<PlayListService>.Instance.UpdateDeviceRelatedProgram(deviceModel.Sn, playListData.Uuid, 0);
            var dbModel = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(playListData.Uuid);
            // JT programs take their program id from the stored copy, and the stored copy takes
            // the partial-update settings from the edited one. The stored copy is then what gets
            // published when it exists.
            if (playListData is JtPlayListData jtPlayListData)
            {
                if (dbModel is JtPlayListData dbJtPlayListData)
                {
                    jtPlayListData.JTProgramId = dbJtPlayListData.JTProgramId;
                    dbJtPlayListData.IsPartialUpdate = jtPlayListData.IsPartialUpdate;
                    dbJtPlayListData.PartialUpdateID = jtPlayListData.PartialUpdateID;
                }
            }


            await OnScreenShot();

            //开启发布
            var guid = Guid.NewGuid().ToString();
            Brireria.Core.Program.Publish.Publish.StartPublish(deviceModel, dbModel ?? playListData, guid);
            TrackPublishMediaType(dbModel ?? playListData);

            NLogHelper.LogInfo(LogModuleType.File, $"------------------------------------------{dbModel?.SceneItems[0].Page.Name} = {playListData?.SceneItems[0].Page.Name} ");
            IsExsitPublishError = false;
            // Both publish buttons stay disabled until the publish result re-enables them.
            IsPublishButtonEnabled = false;
            IsBatchPublishButtonEnabled = false;
        }
        private async void OnBatchPublishCommand(object obj)
        {
            if (SelectedTreeItemModel == null)
            {
                return;
            }
            DeviceModel deviceModel = SelectedTreeItemModel?.DeviceModel;
            if (deviceModel == null || PlayListModel == null)
            {
                return;
            }

            ClearRelatedProgramsAction?.Invoke();
            TopSelectedRelatedProgramAction?.Invoke(PlayListModel.Uuid);

            await OnScreenShot();

            // The batch window is modal and owned by the main window. Buttons are disabled only
            // when it returns true, while the publish popup action runs on every close.
            Window batchPublishWindow = new Brireria.UI.Program.View.BatchPublishWindow(deviceModel, PlayListModel);
            batchPublishWindow.Owner = System.Windows.Application.Current.MainWindow;
            batchPublishWindow.Closed += new EventHandler(batchPublishWindow_Close);
            var result = batchPublishWindow.ShowDialog();
            if (result == true)
            {
                IsExsitPublishError = false;
                IsPublishButtonEnabled = false;
                IsBatchPublishButtonEnabled = false;
            }
        }
        private void batchPublishWindow_Close(object sender, EventArgs e)
        {
            if (PopupPublishAction != null)
            {
                PopupPublishAction();
            }
        }
        
        public static bool IsPathOnCurrentDevice(string path)
        {
            // 非绝对路径默认认为在当前设备（相对路径）
            if (!System.IO.Path.IsPathFullyQualified(path))
                return true;

            // GetPathRoot returns the form DriveInfo.Name uses, such as "C:\", so the roots can be
            // matched directly. UNC roots never match.
            var pathRoot = System.IO.Path.GetPathRoot(path); // e.g. "C:\"

            // 获取当前所有固定磁盘的根路径
            var drives = System.IO.DriveInfo.GetDrives();
            var localRoots = new System.Collections.Generic.HashSet<string>();
            foreach (var d in drives)
            {
                // Only fixed disks count, so paths on removable, network or optical drives return
                // false.
                if (d.DriveType == System.IO.DriveType.Fixed)
                    localRoots.Add(d.Name);
            }

            return localRoots.Contains(pathRoot);
        }
        #region 编辑区：拖拽功能

        public ICommand DeleteWidgetCommand { get; set; }
        public ICommand DivideWidgetCommand { get; set; }

        private void BindingCommand()
        {
            AddMediaToEditArea = new DelegateCommand<object>(OnAddMediaToEditArea, (arg) => true);
            BorderDrawCommand = new DelegateCommand<object>(OnBorderDraw);
            DeleteWidgetCommand = new DelegateCommand<object>(DeleteWidget);
            DivideWidgetCommand = new DelegateCommand<object>(DivideWidget);
        }

        private void DivideWidget(object obj)
        {
            if (containerSelected == null)
                return;

            // A container with a single widget cannot be split. This also guarantees the source
            // container still holds a widget after DeleteWidget below, so it is not removed.
            if (containerSelected.Contents.Widgets.Count <= 1)
                return;

            // A page holds at most 20 windows.
            if (SelectedSceneListItem?.Page.WidgetContainers.Count >= 20)
            {
                ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("Program_MaxWindowCount", null), 20), ResultType.Warning);
                return;
            }
            var screenLayout = new Layout()
            {
                x = "0",
                y = "0",
                width = (this.playListModel.Width / 2.0).ToString(),
                height = (this.playListModel.Height / 2.0).ToString(),
                screenHeight = this.playListModel.Height,
                screenWidth = this.playListModel.Width,
            };
            // When the source window sits at the origin, the new window is offset by 12 so it does
            // not cover it exactly. Either way the new window is half the program size, for
            // example 960x540 for a 1920x1080 program.
            if (ContainerSelected.Layout.xNum == 0 && ContainerSelected.Layout.yNum == 0)
            {
                screenLayout = new Layout()
                {
                    x = "12",
                    y = "12",
                    width = (this.playListModel.Width / 2.0).ToString(),
                    height = (this.playListModel.Height / 2.0).ToString(),
                    screenHeight = this.playListModel.Height,
                    screenWidth = this.playListModel.Width,
                };
            }

            WidgetContainerData newContainer = new WidgetContainerData()
            {
                Uuid = Guid.NewGuid(),
                ZOrder = _selectedSceneListItem.Page.WidgetContainers.Max(r => r.ZOrder) + 1,
                Layout = screenLayout
            };

            if (obj is not ListViewItem listViewItem)
            {
                return;
            }
            if (listViewItem.DataContext is not WidgetData dataContext) return;
            newContainer.Contents.Widgets.Add(dataContext);
            // The moved widget becomes the only one in its new container.
            dataContext.ZOrder = 1;
            _selectedSceneListItem.Page.WidgetContainers.Add(newContainer);

            // ContainerSelected still points at the source container here, so this removes the
            // widget from the old container and its preview. It must run before ContainerSelected
            // is reassigned.
            DeleteWidget(obj);
            //增加预览
            AddWidgetContainerPreview(newContainer, false, true);
            ContainerSelected = newContainer;
            UpdateContainerSelectedScreenSize();
        }

        /// <summary>
        /// 增加容器的预览（同时增加widget预览）
        /// </summary>
        /// <param name="wcData">窗口容器数据</param>
        /// <param name="isSelect">是否选中（从文件添加或者从文件夹添加是选中的）</param>
        /// <param name="isCreate">是否是首次创建</param>
        private ContainerPreview AddWidgetContainerPreview(WidgetContainerData wcData, bool isSelect = false, bool isCreate = true, bool bindLayoutCallback = true)
        {
            //先给布局绑定回调函数
            if (bindLayoutCallback && wcData.Layout != null)
            {
                wcData.Layout.CallBack = RaiseDragHelperAndSelectImage;
            }
            //添加窗口预览
            ContainerPreview wcPreview = new ContainerPreview(wcData, isCreate);
            PreviewManager.Instance.AddContainerPreview(wcData.Uuid.ToString(), wcPreview);

            //初始化窗口中包含的媒体预览
            for (int i = 0; i < wcData.Contents.Widgets.Count; i++)
            {
                WidgetData wData = wcData.Contents.Widgets[i];
                //判断预览是否已存在，存在则直接初始化预览
                WidgetPreviewBase widgetPreview = PreviewManager.Instance.GetWidgetPreview(wData.Uuid.ToString());
                // A widget preview that already exists, for example after being moved between
                // containers, is re-initialised rather than created again.
                if (widgetPreview == null)
                {
                    AddWidgetPreview(wcPreview.GetId(), wData);
                }
                else
                {
                    widgetPreview.InitWidget();
                }
            }
            // 选中容器加边框
            if (isSelect)
            {
                wcPreview.SetWidgetSelect(true);
            }
            else
            {
                wcPreview.StartPreview();
            }

            //设置为可操作
            wcPreview.SetWidgetContainerEnable(true);
            //设置窗口层级
            wcPreview.SetWidgetZ(wcData.ZOrder);

            return wcPreview;
        }
        public void SetTextAction(WidgetPropertyBaseViewModel widget)
        {
            if (widget is TextPropertyBaseViewModel viewModel)
            {
                viewModel.EditTextAction = SetTextAction;
            }
        }
        public void SetTextAction(TextPropertyBaseViewModel text)
        {
            IsShowTextEdit = true;
            if (TextEdit != null)
            {
                TextEdit.ExitWidget();
                TextEdit.InitTextEditControl(
                    text,
                    textInfo: text.TextInfo,
                    isSingleLine: text.SelectWidget?.singleLine ?? false,
                    isJT: IsJT,
                    background: System.Windows.Media.Brushes.Black,
                    onConfirm: text.OnConfirm());
                TextEdit.VerticalAliment = text.VerticalAliment;
                TextEdit.VerticalAlimentAction = text.VerAction;
                TextEdit.HorizontalAliment = text.HorizontalAliment;
                TextEdit.HorizontalAlimentAction = text.HorAction;
            }
        }
        public void SetExitTextAction()
        {
            HideTextEdit();
        }

        /// <summary>
        /// 删除控件
        /// </summary>
        public void DeleteWidget(object  obj)
        {

            if (obj is not ListViewItem listViewItem)
            {
                return;
            }
            if (listViewItem.DataContext is not WidgetData dataContext) return;
            //1.清除预览。
            DeleteWidgetById(dataContext.Uuid.ToString(), ContainerSelected, SelectedSceneListItem);
            //2.清除数据
            if (ContainerSelected != null && ContainerSelected.Contents.Widgets.Count > 0)
            {
                // After a delete the first remaining widget becomes the selection.
                SelectedWidgetItem = ContainerSelected.Contents.Widgets[0];
            }
            ProgramRealTimeCheck();
        }

        /// <summary>
        /// 删除控件并移除预览
        /// </summary>
        /// <param name="uuid">WidgetData Uuid</param>
        /// <param name="widgetContainer">所属容器</param>
        /// <param name="sceneData">所属场景(为空使用当前选中场景)</param>
        private void DeleteWidgetById(string uuid, WidgetContainerData widgetContainer, SceneData sceneData = null)
        {
            if (string.IsNullOrEmpty(uuid) || widgetContainer == null)
            {
                return;
            }
            //1.清除预览
            PreviewManager.Instance.DisposeWidgetPreview(uuid, widgetContainer.Uuid.ToString());
            //2.清除数据
            var widget = widgetContainer.Contents.Widgets.FirstOrDefault(r => r.Uuid.ToString() == uuid);
            if (widget != null)
            {
                // If the deleted widget is the one being edited, the text editor is closed so it
                // does not keep editing removed data.
                if (widget.Uuid == SelectedWidgetItem?.Uuid)
                {
                    HideTextEdit();
                }
                DeleteTableMedia(widget);
                widgetContainer.Contents?.Widgets?.Remove(widget);
            }

            //没有控件了，删除容器
            if (widgetContainer.Contents?.Widgets == null || widgetContainer.Contents.Widgets.Count == 0)
            {
                var targetScene = sceneData ?? SelectedSceneListItem;
                if (targetScene != null)
                {
                    DeleteWidgetContainerById(widgetContainer.Uuid.ToString(), targetScene);
                }
                else
                {
                    SaveData(true);
                }
            }
            else
            {
                SaveData(true);
            }
        }

        /// <summary>
        /// AI水印节目预览删除按钮专用删除方法
        /// </summary>
        private void DeleteAllPlaylistWidgetById(string sceneUuid, string widgetContainerUuid, string widgetUuid)
        {
            if (string.IsNullOrEmpty(sceneUuid) || string.IsNullOrEmpty(widgetContainerUuid) || string.IsNullOrEmpty(widgetUuid))
                return;

            // Uuids are matched as strings because the preview passes them as text.
            var sceneData = PlayListModel?.SceneItems.FirstOrDefault(x => x.Uuid.ToString() == sceneUuid);
            if (sceneData?.Page == null) return;

            var widgetContainer = sceneData.Page.WidgetContainers.FirstOrDefault(x => x.Uuid.ToString() == widgetContainerUuid);
            if (widgetContainer == null) return;

            DeleteWidgetById(widgetUuid, widgetContainer, sceneData);
        }

        public void OnWidgetRectChanged(PreviewWidgetRect rect)
        {
            // A rect with isDrag false that arrives while a drag is in progress marks the end of
            // the drag. That final rect is always applied, the height change is pushed to the
            // container property, and the data is saved once.
            if (IsDruging && !rect.isDrag)
            {

                NLogHelper.LogDebug(LogModuleType.HSerial,
                                   $"OnWidgetRectChanged:[id]{rect.id} [x]{rect.x} [y]{rect.y} [height]{rect.height} [width]{rect.width}");
                IsDruging = true;
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    OnWidgetRectChangeImpl(rect);
                    if (_conHeight != rect.heightNum)
                    {
                        OnContainerLayoutHeightPropertyChanged((int)rect.height);
                        _conHeight = rect.heightNum;
                    }

                    IsDruging = false;
                    SaveData(true);
                });
            }
            else
            {
                // 拖拽中
                if (rect.isDrag)
                {
                    // During a drag only one layout update is queued at a time. Rects that arrive
                    // while IsUpdating is set are dropped, so the preview can outrun the layout
                    // but the dispatcher is not flooded.
                    IsDruging = rect.isDrag;
                    if (IsUpdating)
                    {
                        return;
                    }

                    IsUpdating = true;
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        OnWidgetRectChangeImpl(rect);
                        IsUpdating = false;
                    });
                }
            }
        }

        private void OnWidgetRectChangeImpl(PreviewWidgetRect rect)
        {
            var uuid = rect.id;
            MediaWidgetBase widgetPreview = PreviewManager.Instance.GetWidgetPreviewById(uuid);
            if (widgetPreview != null)
            {
                //容器的尺寸改变，仅仅是layout（包含窗口0的大小和位置layout）
                if (widgetPreview is ContainerPreview containerPreview)
                {
                    UpdateWidgetLayout(rect, containerPreview.ContainerLayout);
                }
                //窗口1：大小和位置，包括窗口1里面的元素大小一起改变的layout
                else if (widgetPreview is WidgetPreviewBase widgetPreviewBase)
                {
                    UpdateWidgetLayout(rect, widgetPreviewBase.ContainerLayout);
                }
            }
        }

        private void UpdateWidgetLayout(PreviewWidgetRect rect, Layout widgetLayout)
        {
            // Screen size is refreshed from the program on every update so the layout keeps
            // scaling against the current program resolution.
            widgetLayout.screenHeight = this.playListModel.Height;
            widgetLayout.screenWidth = this.playListModel.Width;
            // Only the integer parts are compared. A sub-pixel move, for example from 10.2 to
            // 10.7, leaves the stored string untouched, while 10.7 to 11.1 rewrites it.
            if ((int)widgetLayout.xNum != (int)rect.xNum)
            {
                widgetLayout.x = rect.x.ToString();
            }

            if ((int)widgetLayout.yNum != (int)rect.yNum)
            {
                widgetLayout.y = rect.y.ToString();
            }

            if ((int)widgetLayout.widthNum != (int)rect.widthNum)
            {
                widgetLayout.width = rect.width.ToString();
            }

            if ((int)widgetLayout.heightNum != (int)rect.heightNum)
            {
                widgetLayout.height = rect.height.ToString();
            }
        }

        #endregion

        public ICommand SaveProgramCommand
        {
            get
            {
                // A new command is created on every read.
                return new DelegateCommand<object>(OnSaveProgram);
            }
        }
        private void OnSaveProgram(object obj)
        {
            ForceSaveData(true);
            if (playListModel != null)
            {
                TrackProgramManagement(ProgramManagementOperationType.EditProgram, playListModel.Name, true);
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_SaveSuccess", null), ResultType.Success);
        }

        private void ForceSaveData(bool checkCurrentPage = true, bool recalculatePageDuration = false)
        {
            SaveData(checkCurrentPage, recalculatePageDuration);
        }

        /// <summary>
        /// 保存节目数据
        /// </summary>
        public void SaveData(bool checkCurrentPage = true, bool recalculatePageDuration = false)
        {
            SaveDataCore(checkCurrentPage, recalculatePageDuration);
        }

        private void SaveDataCore(bool checkCurrentPage, bool recalculatePageDuration)
        {
            // Nothing is saved without a loaded program.
            if (playListModel == null)
                return;

            // The empty-page hint is hidden when a custom layout page has no containers, or when
            // the selected page has at least one container. In every other case it is shown,
            // including when no scene is selected. This is set before the null checks, so it
            // updates even when the save stops early.
            IsShowNoWid = (IsUserCustomerLayout && SelectedSceneListItem?.Page?.WidgetContainers?.Count == 0 ||
                            (SelectedSceneListItem != null && SelectedSceneListItem?.Page?.WidgetContainers?.Count > 0)) ? false : true;

            
            // With no selected scene, the save ends after updating the empty-page hint. Nothing is
            // stored and no events are raised.
            if (_selectedSceneListItem == null)
            {
                return;
            }
            if (checkCurrentPage)
            {
                var item = playListModel.SceneItems.FirstOrDefault(r => r.Page.Name.Equals(_selectedSceneListItem.Page.Name));
                if (item == null)
                {
                    // If the selected page's name is not found in the program, the save stops and
                    // nothing is stored.
                    return;
                }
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
                                // The widget's list position becomes its ZOrder, counting from 1.
                                // For three widgets this gives 1, 2 and 3 in list order, so the
                                // saved stacking matches the list. Null entries are skipped, but
                                // they still use up their number.
                                widget.ZOrder = i + 1;
                            }
                        }
                        // Removing and then inserting at the same index keeps the container's
                        // position in the page. It swaps in the edited containerSelected instance,
                        // which raises collection change notifications that replacing contents in
                        // place would not. This only runs when containerSelected is found in the
                        // matched page.
                        _selectedSceneListItem.Page.WidgetContainers.RemoveAt(index);
                        _selectedSceneListItem.Page.WidgetContainers.Insert(index, containerSelected);
                    }
                }
                {
                    var index = playListModel.SceneItems.IndexOf(item);
                    if (index >= 0 && index < playListModel.SceneItems.Count)
                    {
                        var beforeReplaceRules = _selectedSceneListItem.Rules;
                        
                        NLogHelper.LogDebug($"播放时长：SaveData - 保存前 Rules = {beforeReplaceRules}，准备替换 SceneItems[{index}]", nameof(SaveDataCore));
                        
                        // This puts the edited scene item back into playListModel at its original
                        // position, so scene order is kept. The item is matched by page name, so
                        // if two pages share a name, the first one is replaced.
                        playListModel.SceneItems.RemoveAt(index);
                        playListModel.SceneItems.Insert(index, _selectedSceneListItem);
                        
                        // If the replaced item's Rules no longer matches the value read before the
                        // swap, the earlier non-empty value is written back. An empty or null
                        // earlier value is never restored, so whatever the item holds after the
                        // swap stays.
                        if (_selectedSceneListItem.Rules != beforeReplaceRules && !string.IsNullOrEmpty(beforeReplaceRules))
                        {
                            NLogHelper.LogWarn($"播放时长：SaveData - 检测到 Rules 在替换后被覆盖，从 {_selectedSceneListItem.Rules} 恢复为 {beforeReplaceRules}", nameof(SaveDataCore));
                            _selectedSceneListItem.Rules = beforeReplaceRules;
                        }
                        
                        NLogHelper.LogDebug($"播放时长：SaveData - 替换后 Rules = {_selectedSceneListItem.Rules}", nameof(SaveDataCore));
                    }
                }
            }
            
            if (SelectedSceneListItem != null)
            {
                var pageName = SelectedSceneListItem?.Page?.Name ?? "未知页面";
                var pageUuid = SelectedSceneListItem?.Uuid ?? Guid.Empty;
                // A missing Rules value is shown as TIMES, but only in the log.
                var currentRules = SelectedSceneListItem?.Rules ?? "TIMES";
                var currentDuration = SelectedSceneListItem?.Duration;
                var currentCalculatedDuration = SelectedSceneListItem?.CalculatedDuration;

                // Any of these four flags means a user edit or scene load is in progress. In that
                // case the page duration is left as it is, so a recalculation cannot overwrite the
                // value the user is entering. Each active flag is logged separately below.
                if (!_isSceneInitializing && !_isRulesChanging && !_isRepeatCountChanging && !_isDurationChanging)
                {
                    NLogHelper.LogInfo($"播放时长：SaveData - 组件变化触发重算 - 页面: {pageName} (UUID: {pageUuid}), 规则: {currentRules}, 当前Duration: {currentDuration}ms, 当前CalculatedDuration: {currentCalculatedDuration}ms");
                    
                    RecalculateSelectedScenePageDurationByCapability();
                    PlayListModel?.NotifyTotalDurationChanged();
                    
                    var newDuration = SelectedSceneListItem?.Duration;
                    var newCalculatedDuration = SelectedSceneListItem?.CalculatedDuration;
                    NLogHelper.LogInfo($"播放时长：SaveData - 组件变化重算完成 - 页面: {pageName} (UUID: {pageUuid}), Duration: {currentDuration}ms -> {newDuration}ms, CalculatedDuration: {currentCalculatedDuration}ms -> {newCalculatedDuration}ms");
                }
                else
                {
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
                // Widget repeat counts are normalized after any duration recalculation and before
                // the list is stored, so the saved data contains the normalized values.
                Brireria.Core.Program.Utils.NormalizeWidgetRepeatCount(playListModel);
            }
            // A failed store is only logged. The related-link update, the protocol update and the
            // change events below still run.
            if (!UpdatePlayList())
            {
                NLogHelper.LogInfo($"实时更新节目数据失败");
            }

            // This check only logs. It uses the same conditions as the device-link update below,
            // except that a program switch load is in progress, so the skipped update still shows
            // up in the log.
            if (_programSwitchLoadInProgress && !_suppressDeviceRelatedProgramOnSave && isSelectRelated && isLoadRelated && isErrorRelated && DeviceModel != null)
            {
                NLogHelper.LogDebug(
                    "保存节目跳过关联更新：节目切换加载中（至 ApplicationIdle 后解除）",
                    nameof(SaveDataCore));
            }

            // The device-link update only runs when all three related flags are set, a device is
            // selected, and neither the suppress flag nor a program switch load is active. The
            // related list is cleared before the current program is moved to the top. Then the
            // device Sn is linked to this program Uuid with the value 0.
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
            UpdateJtProgramProtocol();
            _sceneDataChanged?.Invoke();
            NLogHelper.LogDebug(
                $"[ImageEditDiag] SaveDataCore invoke sceneQtChanged prog={playListModel.Uuid} " +
                $"tid={System.Environment.CurrentManagedThreadId} ui={(System.Windows.Application.Current?.Dispatcher.CheckAccess() ?? false)}",
                nameof(SaveDataCore));
            // This runs after the store, so listeners see the saved data. The debug logs on either
            // side record the thread and whether it is the UI thread.
            _sceneDataQtChanged?.Invoke();
            NLogHelper.LogDebug(
                $"[ImageEditDiag] SaveDataCore sceneQtChanged returned prog={playListModel.Uuid}",
                nameof(SaveDataCore));
        }
        private bool UpdatePlayList()
        {
            if (playListModel == null)
            {
                return false;
            }

            // The stored name is read back before saving so the in-memory name does not overwrite
            // it. For Jt programs the stored JTProgramId is kept the same way. Both are copied
            // only when a stored copy exists and, for the id, when both sides are Jt data.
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

            var result = NormalSingleton<global::BLL.Program.PlayListService>.Instance.UpdatePlayList(playListModel);

            return result;
        }

        public Action<WidgetData> OnSelectWidgetChanged { get; set; }
        
        private void SelectWidgetChanged(WidgetData widget)
        {
            // A null widget or a widget with no Type clears the property panel and stops here. The
            // preview is not selected and OnSelectWidgetChanged is not raised.
            if (widget == null || widget.Type == null)
            {
                CurrentControl = null;
                return;
            }
            HideTextEdit();
            var preview = PreviewManager.Instance.GetWidgetPreview(widget.Uuid.ToString());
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
                        // Saves from the property panel always pass true, so the current page is
                        // matched and swapped back into the program.
                        SaveData(true);                        
                    });
                    
                    // 播放时长变更回调：当子组件播放时长变更时，重新计算页面播放时长
                    viewModel.OnWidgetDurationChangedCallback = (recalculate) =>
                    {
                        // The recalculation only runs when the panel asks for it and a scene is
                        // selected. Otherwise the callback does nothing.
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
                                if (SelectedSceneListItem.Duration.HasValue)
                                {
                                    NLogHelper.LogDebug($"播放时长：组件播放时长变更回调 - 页面播放时长已更新: {oldDuration}ms -> {newDuration}ms，强制触发 PropertyChanged 事件");
                                    var tempDuration = SelectedSceneListItem.Duration;
                                    // 先设置为 null，再设置为新值，确保 PropertyChanged 被触发
                                    SelectedSceneListItem.Duration = null;
                                    SelectedSceneListItem.Duration = tempDuration;
                                }
                            }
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
            if (preview != null)
            {
                preview.SetWidgetSelect(true);
            }
            OnSelectWidgetChanged?.Invoke(widget);
            
        }

        
        
        public void OnWidgetDurationCallback(Brireria.UI.Program.qt.DurationCallbackData callbackData)
        {
            try
            {
                if (callbackData == null)
                {
                    NLogHelper.LogWarn("播放时长回调：回调数据为空");
                    return;
                }
                // Devices that do not support page duration playback return here. The preview's
                // widget durations are then never written back to the widget or the page.
                if (_deviceModel == null || !_deviceModel.IsSupportPageDuration())
                {
                    // 不按页面时长播放（如标牌器）：播放页可能仍有子组件时长回调，但不写回页面/组件时长
                    NLogHelper.LogDebug($"播放时长回调：设备不支持页面按时长播放，跳过预览对组件与页面时长的回写，callbackId={callbackData.Id}, callbackType={callbackData.Type}, callbackDuration={callbackData.Duration}ms");
                    return;
                }
                // 更新组件的播放时长
                var widgetData = MediaWidgetBase.UpdateWidgetDuration(callbackData);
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
                if (SelectedSceneListItem.Page.Widgets != null && SelectedSceneListItem.Page.Widgets.Count > 0)
                {
                    NLogHelper.LogDebug($"播放时长回调：检测到页面 {SelectedSceneListItem.Page?.Name} 存在直接挂载的媒体（Page.Widgets 数量: {SelectedSceneListItem.Page.Widgets.Count}），这可能是来自旧版本的数据");
                    foundInPageWidgets = SelectedSceneListItem.Page.Widgets.Any(w => w.Uuid.ToString() == widgetData.Uuid.ToString());
                }

                // 兼容：直接修改 SelectedSceneListItem.Page.Widgets 时组件不在容器中，仍需在回调时重新计算并更新属性区
                if (foundInContainer || foundInPageWidgets)
                {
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

        private void RecalculateSelectedScenePageDurationByCapability()
        {
            if (SelectedSceneListItem == null)
            {
                return;
            }
            // For Jt programs, only media widgets count toward the page duration.
            bool includeMediaOnlyWhenPlayDuration = ProgramType.IsJtProgram();
            // A device that supports page duration gets the recalculated value written into the
            // page duration. Any other device, or no device, only has the calculated value
            // updated, so a Duration the user set is kept.
            if (DeviceModel?.IsSupportPageDuration() == true)
            {
                Brireria.Core.Program.Utils.RecalculatePageDurationAndOverride(SelectedSceneListItem, includeMediaOnlyWhenPlayDuration);
            }
            else
            {
                Brireria.Core.Program.Utils.RecalculatePageDurationCalcOnly(SelectedSceneListItem, includeMediaOnlyWhenPlayDuration);
            }
        }

        #region Widget Management - New Methods

        /// <summary> хЖЕхо╣хМ║хЯЯцЦ░хвЮшПЬхНХ </summary>
        public void OnAddWidgetToArea(AddWidgetResult result)
        {
            if (result == null || _selectedSceneListItem == null)
            {
                return;
            }

            bool bNewContainer = false;
        
            string parentUuid = result.ParentUuid;
        
            var containerData = _selectedSceneListItem.Page.WidgetContainers
                .FirstOrDefault(c => parentUuid == c.Uuid.ToString());

            // шО╖хПЦхо╣хЩищвДшзИчкЧхПг
            var containerArea = PreviewManager.Instance.GetContainerPreview(parentUuid);
        
            if (containerData == null)
            {
                int zOrder = 0;
                int containerNum = _selectedSceneListItem.Page.WidgetContainers.Count;
                if (containerNum != 0)
                {
                    // A new container goes above every existing one. With containers at z 0, 3 and 5,
                    // the new one gets 6. On an empty page it starts at 0.
                    zOrder = _selectedSceneListItem.Page.WidgetContainers.Max(x => x.ZOrder) + 1;
                }

                containerData = new WidgetContainerData
                {
                    Uuid = new Guid(parentUuid),
                    ZOrder = zOrder,
                    Layout = new Layout
                    {
                        x = result.Layout.X.ToString(),
                        y = result.Layout.Y.ToString(),
                        width = result.Layout.Width.ToString(),
                        height = result.Layout.Height.ToString(),
                        screenHeight = playListModel.Height,
                        screenWidth = playListModel.Width
                    }
                };

                // хИЫх╗║шзЖшзЙхЕГч┤ахо╣хЩичЪДщвДшзИ
                containerArea = AddWidgetContainerPreview(containerData, isSelect: true);
            
                // х░ЖцЦ░хо╣хЩиц╖╗хКахИ░цХ░цНоцибхЮЛ
                _selectedSceneListItem.Page.WidgetContainers.Add(containerData);
                bNewContainer = true;
            }

            WidgetData lastWidget = null;

            foreach (var widget in result.WidgetList)
            {
                lastWidget = WidgetDataManager.Instance.GetWidgetData(widget.Uuid);

                if (lastWidget == null)
                {
                    // Returning here skips the z-order renumbering, the save and the check. Widgets
                    // already added earlier in this loop stay in the container without being saved by
                    // this call.
                    return;
                }

                NormalizeAspectRatioForJtMedia(lastWidget);
                lastWidget.Layout = containerData.Layout;
                WidgetDataManager.Instance.UpdateMetaData(lastWidget, containerData.Layout);

                // The check runs after the widget has been given the container layout but before it is
                // added to Contents, so it only sees widgets already in the area. An Excel widget with
                // fixed rows blocks the area from taking any more content.
                if (CheckContainerHasExcelFixedRowsWidget(containerData))
                {
                    DeleteWidgetById(lastWidget.Uuid.ToString(), containerData, SelectedSceneListItem);

                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ExcelFixRowsTips"),
                        ResultType.Warning, 3);
                    // Clearing lastWidget keeps the rejected widget from being selected below. The
                    // else-if branch then restores the preview and selection that were there before.
                    lastWidget = null;
                }
                else
                {
                    AddWidgetPreview(containerArea.GetId(), lastWidget, true, false);

                    containerData.Contents.Widgets.Add(lastWidget);

                    // A new container was created at the size of the incoming layout, so its text
                    // already fits. Only an existing container, whose height may differ, needs the
                    // font size recalculated.
                    if (!bNewContainer)
                    {
                        UpdateSingleLineWidgetFontSize(lastWidget, containerData);
                    }
                }
            }

            // Widgets are renumbered 1..n in list order after every add, which closes gaps left by
            // rejected or deleted widgets. The last widget in the list is drawn on top.
            for (int i = 0; i < containerData.Contents.Widgets.Count; i++)
            {
                UpdateWidgetZOrder(containerData.Contents.Widgets[i], i + 1);
            }

            if (lastWidget != null)
            {
                ContainerSelected = containerData;
                SelectedWidgetItem = lastWidget;
            }
            else if (SelectedWidgetItem != null)
            {
                containerArea?.StartPreview();
                PreviewManager.Instance.GetWidgetPreview(SelectedWidgetItem?.Uuid.ToString())
                    ?.SetWidgetSelect(true);
            }

            // Each container keeps its own z value. This loop only pushes the current values to the
            // previews so they match the data.
            for (int i = 0; i < _selectedSceneListItem.Page.WidgetContainers.Count; i++)
            {
                UpdateWidgetContainerZOrder(_selectedSceneListItem.Page.WidgetContainers[i],
                    _selectedSceneListItem.Page.WidgetContainers[i].ZOrder);
            }

            SetJtProgramWidgetDuration();

            // The data is saved before the real-time check, so the check runs against the stored
            // state.
            SaveData(checkCurrentPage: true);

            ProgramRealTimeCheck();

            RaisePropertyChanged(nameof(ClearIsEnabled));
        }

        private static void UpdateSingleLineWidgetFontSize(WidgetData lastWidget, WidgetContainerData widgetContainerData)
        {
            if (lastWidget.Type == nameof(MediaTypeEnum.RICH_TEXT) ||
                lastWidget.Type == nameof(MediaTypeEnum.COLORFUL_TEXT))
            {
                if (lastWidget.singleLine)
                {
                    var widget =
                        PreviewManager.Instance.GetWidgetPreview(lastWidget?.Uuid.ToString());
                    if (lastWidget?.Type == nameof(MediaTypeEnum.RICH_TEXT))
                    {
                        var customArgs = lastWidget.GetMetadata<RichTextInfo>(); //customArgs
                        if (customArgs?.IsAutoFontSize == true)
                        {
                            var sourceData = customArgs?.Content;
                            if (sourceData?.TextAttributes.FirstOrDefault()?.TextInfo?.Font != null)
                            {
                                // Auto size is 72% of the area height, clamped to 8..512 points.
                                // Example: a 100 px tall area gives (int)(100 * 0.72) = 72, a 5 px
                                // area gives 3 and is raised to 8, and an 800 px area gives 576 and is
                                // cut to 512.
                                customArgs.Content.TextAttributes.FirstOrDefault().TextInfo.Font.Size =
                                    Math.Max(8, Math.Min(512, (int)(widgetContainerData.Layout.heightNum * 0.72)));
                                if (widget is TextWidgetPreview textWidgetPreview)
                                {
                                    textWidgetPreview.setSource(customArgs.Content);
                                }
                            }
                        }
                    }
                    else if (lastWidget?.Type == nameof(MediaTypeEnum.COLORFUL_TEXT))
                    {
                        var customArgs = lastWidget.GetMetadata<ColorfulTextMediaInfo>(); //customArgs
                        if (customArgs?.IsAutoFontSize == true)
                        {
                            if (customArgs?.ContentInfo?.TextProperty.Font != null)
                            {
                                // Uses the same 72%-of-height rule and 8..512 clamp as the rich text
                                // branch, so both text types pick the same size for the same area.
                                customArgs.ContentInfo.TextProperty.Font.Size =
                                    Math.Max(8, Math.Min(512, (int)(widgetContainerData.Layout.heightNum * 0.72)));

                                if (widget is ColorTextWidgetPreview colorPreview)
                                {
                                    colorPreview.SetFontSize(customArgs.ContentInfo.TextProperty.Font.Size);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void UpdateWidgetContainerZOrder(WidgetContainerData pageWidgetContainer, int zOrder)
        {
            pageWidgetContainer.ZOrder = zOrder;
            PreviewManager.Instance.GetContainerPreview(pageWidgetContainer.Uuid.ToString())
                ?.SetWidgetZ(zOrder);
        }

        private void UpdateWidgetZOrder(WidgetData widget, int zOrder)
        {
            widget.ZOrder = zOrder;
            PreviewManager.Instance.GetWidgetPreview(widget.Uuid.ToString())
                ?.SetWidgetZ(zOrder);
        }

        /// <summary> хИдцЦнхо╣хЩиф╕нцШпхРжхнШхЬихЫ║хоЪшбМцХ░чЪД Excel Widget </summary>
        private bool CheckContainerHasExcelFixedRowsWidget(WidgetContainerData widgetContainerData)
        {
            return widgetContainerData.Contents.Widgets.Any(n => n.Type == nameof(MediaTypeEnum.OfficeControl) &&
                ((n.GetMetadata<OfficeData>()?.FixedRows ?? 0) > 0));
        }

        public void OnDeleteWidgetContainer()
        {
            if (ContainerSelected == null)
            {
                return;
            }

            DeleteWidgetContainerById(ContainerSelected.Uuid.ToString(), SelectedSceneListItem);

            ProgramRealTimeCheck();
            RaisePropertyChanged(nameof(ClearIsEnabled));
            HideTextEdit();
        }

        private void DeleteWidgetContainerById(string uuid, SceneData sceneData)
        {
            if (string.IsNullOrEmpty(uuid) || sceneData == null)
            {
                return;
            }

            var widgetContainer = sceneData.Page.WidgetContainers.FirstOrDefault(x => x.Uuid.ToString() == uuid);
            if (widgetContainer == null)
            {
                return;
            }

            // Table files are deleted from disk before the container leaves the model, while its
            // widget list can still be reached.
            DeleteWidgetData(widgetContainer);

            // чз╗щЩд Widget Container цХ░цНо
            sceneData.Page.WidgetContainers.Remove(widgetContainer);

            // The preview is disposed after the data is removed. If this were skipped, a preview
            // without data would stay on screen.
            PreviewManager.Instance.DisposeWidgetContainerPreview(uuid);

            // The selection is only moved when the deletion was on the page being edited. Deletions
            // from other pages, made by the publish check, leave the current selection alone.
            if (sceneData.Uuid == SelectedSceneListItem?.Uuid)
            {
                // Falls back to the last container in the list. If that container has no widgets,
                // SelectedWidgetItem keeps its previous value.
                ContainerSelected = sceneData.Page.WidgetContainers.LastOrDefault();
                if (ContainerSelected != null)
                {
                    if (ContainerSelected.Contents.Widgets.Count > 0)
                        SelectedWidgetItem = ContainerSelected.Contents.Widgets[0];
                    PreviewManager.Instance.GetContainerPreview(ContainerSelected.Uuid.ToString()).SetWidgetSelect(true);
                }
                else
                {
                    SelectedWidgetItem = null;
                }
            }

            SaveData(checkCurrentPage: true);
        }

        private void DeleteWidgetData(WidgetContainerData container)
        {
            if (container == null)
            {
                return;
            }

            foreach (var widget in container.Contents.Widgets)
            {
                DeleteTableMedia(widget);
            }
        }

        private static void DeleteTableMedia(WidgetData widgetData)
        {
            try
            {
                // Only TableParser widgets own a file at OriginalDataSource, so only those files are
                // deleted.
                if (widgetData.Type == nameof(MediaTypeEnum.TABLE) && widgetData?.OriginalDataSource != null)
                {
                    File.Delete(widgetData.OriginalDataSource);
                }
            }
            catch (Exception ex)
            {
                // Delete failures are only logged, so a locked or missing file never stops the
                // container from being removed.
                NLogHelper.LogInfo(LogModuleType.ProgramModule,
                    $"DeleteTableMedia {widgetData.OriginalDataSource} error:{ex.Message}");
            }
        }


        private void DeleteAllWidgetContainerById(string sceneUuid, string widgetContainerUuid)
        {
            if (string.IsNullOrEmpty(sceneUuid) || string.IsNullOrEmpty(widgetContainerUuid))
            {
                return;
            }

            // The scene is looked up in the whole playlist, not only the selected page, because
            // publish-check errors can point at any page.
            SceneData sceneData = PlayListModel?.SceneItems.FirstOrDefault(x => x.Uuid.ToString() == sceneUuid);
            if (sceneData == null || sceneData.Page == null)
            {
                return;
            }

            DeleteWidgetContainerById(widgetContainerUuid, sceneData);
        }

        public ICommand GoToTodayCommand => new DelegateCommand<object>(GoToToday);

        #region MVVMшзЖхйЪчнЙшЗ│ЯП╣ 

        public DateTime DatePickerTime
        {
            set
            {
                _datePickerTime = value;
                RaisePropertyChanged(nameof(DatePickerTime));
            }
            get => _datePickerTime;
        }


        private void GoToToday(Object obj)
        {
            DatePickerTime = DateTime.Today;
        }

        #endregion

        #endregion

        #region Program ViewModel


        private void OnProgramRealTimeCheckAction(object sender, global::Base.MessageCenter.MessageEventArgs e)
        {
            ProgramRealTimeCheck();
        }

        private void ProgramRealTimeCheck()
        {
            CheckWidgetEnable();
        
            var deviceItem = SelectedTreeItemModel;
            if (deviceItem != null)
            {
                ProgramCheckManager.GetInstance().ProgramCheck(playListModel, deviceItem.DeviceModel);
            }
        }

        private void CheckWidgetEnable()
        {
            var pageWidgetContainer = _selectedSceneListItem?.Page.WidgetContainers;
            OnWidgetChangedCallback?.Invoke(pageWidgetContainer);
        }

        public void OnProgramCheckDeleteAction(ErrorContent errorContent)
        {
            var sceneUuid = errorContent.PageErrorData.SceneUuid;
            // Each publish error type maps to the smallest unit that gets removed: a widget, a whole
            // container or a whole page. Types that are not listed, and the ones that only break,
            // leave the data unchanged.
            switch (errorContent.PublishErrorType)
            {
                case PublishErrorType.UnSupportHDMI:
                case PublishErrorType.OfficeAnalysisInProgress:
                    break;
                case PublishErrorType.MediaNotExist:
                case PublishErrorType.HtmlAddressIsEmpty:
                case PublishErrorType.StreamMediaAddressIsEmpty:
                case PublishErrorType.RssAddressIsEmpty:
                case PublishErrorType.OfficeAnalysisFailed:
                    PublishCheck_DeleteWidget(sceneUuid, errorContent);
                    break;
                case PublishErrorType.PageExistEmpty:
                    PublishCheck_DeletePage(sceneUuid, errorContent);
                    break;
                case PublishErrorType.UnSupportNoEnvironmentMedia:
                    PublishCheck_DeleteWidgetContainer(sceneUuid, errorContent);
                    break;
                case PublishErrorType.WidgetExistEmpty:
                case PublishErrorType.OverSpec:
                    PublishCheck_DeleteWidgetContainer(sceneUuid, errorContent);
                    break;
                case PublishErrorType.ScheduleProgramNotExist:
                    break;
            }
        }

        private void PublishCheck_DeleteWidget(Guid sceneUuid, ErrorContent errorContent)
        {
            foreach (var error in errorContent.ErrorDataLists)
            {
                var containerUuid = error.WidgetContainerUuid;
                var widgetUuid = error.WidgetUuid;

                DeleteAllPlaylistWidgetById(sceneUuid.ToString(), containerUuid.ToString(), widgetUuid.ToString());
            }

            ProgramRealTimeCheck();
        }

        private void PublishCheck_DeletePage(Guid sceneUuid, ErrorContent errorContent)
        {
            if (errorContent.PublishErrorType != PublishErrorType.PageExistEmpty)
            {
                return;
            }

            // The check is whether the page being deleted is the one currently open in the editor.
            var isCurrentPage = SelectedSceneListItem?.Uuid == sceneUuid;
            if (PlayListModel != null)
            {
                if (isCurrentPage && SelectedSceneListItem != null)
                {
                    // A playlist must keep at least one page. The last page is never deleted; a
                    // warning is shown instead.
                    if (PlayListModel.SceneItems.Count <= 1)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PublishCheck_Tips_PageOnlyOne_CannotDelete"),
                            ResultType.Warning, 3);
                        return;
                    }
                    else
                    {
                        DeletePageByUuid(sceneUuid);
                        // When the current page is deleted, the scene is not updated, because the page
                        // being shown no longer exists.
                        SaveData(checkCurrentPage: false);
                    }
                }
                else
                {
                    DeletePageByUuid(sceneUuid);
                    SaveData(checkCurrentPage: true);
                }

                if (WidContainerSettingControlViewModel != null)
                {
                    // The selection is read before UpdatePages rebuilds the page list, so it can be
                    // restored by Uuid afterwards.
                    var prevSelectedPageUuid = WidContainerSettingControlViewModel.SelectedPage?.Uuid;
                
                    WidContainerSettingControlViewModel.UpdatePages(PlayListModel);
                
                    // If the page that was selected in the settings panel has been deleted, the
                    // selection falls back to the first page that remains.
                    if (prevSelectedPageUuid == sceneUuid ||
                        prevSelectedPageUuid.HasValue && prevSelectedPageUuid == sceneUuid)
                    {
                        WidContainerSettingControlViewModel.SelectedPage =
                            WidContainerSettingControlViewModel.CurrentPages?.FirstOrDefault();
                    }
                    else if (prevSelectedPageUuid.HasValue)
                    {
                        WidContainerSettingControlViewModel.SetSelectedPage(prevSelectedPageUuid.Value);
                    }
                }

                ProgramRealTimeCheck();
            }
        }

        private void DeletePageByUuid(Guid sceneUuid)
        {
            var sceneData = PlayListModel?.SceneItems.FirstOrDefault(x => x.Uuid == sceneUuid);
            if (sceneData != null)
            {
                PlayListModel?.SceneItems.Remove(sceneData);
                TrackMediaEdit(MediaTypeManagerOperationType.DeletePage, sceneData.Page?.Name ?? string.Empty,
                    "");
            }
        }

        private void PublishCheck_DeleteWidgetContainer(Guid sceneUuid, ErrorContent errorContent)
        {
            if (errorContent.PublishErrorType != PublishErrorType.UnSupportNoEnvironmentMedia &&
                errorContent.PublishErrorType != PublishErrorType.WidgetExistEmpty &&
                errorContent.PublishErrorType != PublishErrorType.OverSpec)
            {
                return;
            }

            // The Uuids are copied to a list first, because each deletion changes the page's container
            // collection.
            var widgetContainerUuidList = errorContent.ErrorDataLists.Select(x => x.WidgetContainerUuid).ToList();
            foreach (var uuid in widgetContainerUuidList)
            {
                DeleteAllWidgetContainerById(sceneUuid.ToString(), uuid.ToString());
            }

            ProgramRealTimeCheck();
        }

        public void OnDragInfoChanged(DragInfoChangedResult result)
        {
            if (result == null || SelectedSceneListItem == null)
            {
                return;
            }

            WidgetContainerData currentContainer = SelectedSceneListItem.Page.WidgetContainers.FirstOrDefault(
                container => container.Uuid.ToString() == result.Id);
            UpdateOfficeLayoutReload(currentContainer, result);
        }

        private void UpdateOfficeLayoutReload(WidgetContainerData currentContainer, DragInfoChangedResult result)
        {
            // Only a finished drag, one with Released set, triggers a reload. Intermediate drag
            // updates are ignored.
            if (currentContainer == null || result.Released == null)
            {
                return;
            }

            foreach (var widget in currentContainer.Contents.Widgets)
            {
                if (widget.Type != nameof(MediaTypeEnum.OfficeControl))
                {
                    continue;
                }

                widget.Layout.screenWidth = PlayListModel?.Width ?? 0;
                widget.Layout.screenHeight = PlayListModel?.Height ?? 0;

                // If the released size matches the last recorded size, the area only moved. Moving
                // does not need the office pages rendered again, so the layout is left unchanged.
                if (widget.OldLayout.width == result.Released.Width.ToString() &&
                    widget.OldLayout.height == result.Released.Height.ToString())
                {
                    widget.OldLayout.width = result.Released.Width.ToString();
                    widget.OldLayout.height = result.Released.Height.ToString();
                    continue;
                }

                widget.OldLayout.width = result.Released.Width.ToString();
                widget.OldLayout.height = result.Released.Height.ToString();
                widget.Layout.Setxyzwh(result.Released.X.ToString(), result.Released.Y.ToString(),
                    result.Released.Width.ToString(),
                    result.Released.Height.ToString());

                var officeData = widget.GetMetadata<OfficeData>();
                // PPT previews are not reloaded on resize. Only Word and Excel property view models
                // rebuild their picture lists for the new size.
                if (officeData != null && officeData.OfficeType != OfficeDataType.Ppt)
                {
                    var control = RightPropertyControlManager.Instance.GetOrCreatePropertyControl(
                        widget, ProgramRealTimeCheck, false);
                    switch (control?.DataContext)
                    {
                        case WordPropertyControlViewModel wordPropertyControlViewModel:
                            wordPropertyControlViewModel.ReloadOfficePictureList();
                            break;
                        case ExcelPropertyControlViewModel excelPropertyControlViewModel:
                            excelPropertyControlViewModel.ReloadOfficePictureList();
                            break;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds a new command on every get, unlike the other commands here, so a binding that reads
        /// this property again receives a different instance. The parameter is the TextBox being
        /// edited, and its Tag must be a PageData for the rename to happen.
        /// </summary>
        public ICommand LostFocusCommand
        {
            get
            {
                return new DelegateCommand<object>((param) =>
                {
                    NLogHelper.LogInfo(LogModuleType.HMI, "焦点丢失开始页面重命名");
                    if (SelectedSceneListItem == null)
                    {
                        NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名-SelectedSceneListItem == null");
                        return;
                    }
                    TextBox textBox = param as TextBox;
                    if (textBox != null)
                    {
                        // An unchanged name, or a Tag that is not a PageData, exits quietly without
                        // showing any message to the user.
                        string oldName = SelectedSceneListItem.Page.Name;
                        if (textBox == null || oldName == textBox.Text || !(textBox.Tag is PageData))
                        {
                            NLogHelper.LogDebug(LogModuleType.HMI, $"页面重命名- name={oldName}- {textBox == null}");
                            return;
                        }
                        // Trimming happens after the comparison with the old name, so " Page1 "
                        // against "Page1" still goes on to the duplicate check, which then reports the
                        // name as already taken.
                        var newName = textBox.Text.Trim();
                        NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名- newName=" + newName);
                        if (string.IsNullOrEmpty(newName))
                        {
                            NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名- Common_RenameEmpty");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_RenameEmpty"), ResultType.Failure);
                            // Every rejected name re-reads the bound source into the TextBox, which
                            // puts the old name back on screen.
                            textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                            return;
                        }
                        else if (!RegexHelper.IsTryMatch(newName, @"^[\p{L}\p{N}\p{M} ~!@#\$^&\-_+=.]{1,64}$"))
                        {
                            NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名- Common_RenameFailed");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_RenameFailed"), ResultType.Failure);
                            textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                            return;
                        }
                        else if (PlayListService.Instance.CheckPageNameIsExists(PlayListModel?.Uuid.ToString(), newName))
                        {
                            NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名- Program_NameExists");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_NameExists"), ResultType.Failure);
                            textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                            return;
                        }
                        else if (SelectedSceneListItem != null)
                        {
                            NLogHelper.LogDebug(LogModuleType.HMI, "页面重命名- SelectedSceneListItem != null");
                            // The name is assigned and saved before the container settings view is
                            // told about it, so that view sees the persisted name.
                            SelectedSceneListItem.Page.Name = newName;
                            SaveData(true);
                            if (WidContainerSettingControlViewModel != null && SelectedSceneListItem!=null)
                            {
                                WidContainerSettingControlViewModel.UpdatePageName(SelectedSceneListItem.Uuid, newName);
                            }
                            NLogHelper.LogDebug(LogModuleType.HMI, "页面重命名- Device_RenameSuccess");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"), ResultType.Success);
                        }
                        else
                        {
                            NLogHelper.LogDebug(LogModuleType.HMI, "页面重命名- Device_RenameFailed");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Failure);
                        }
                    }
                }, p => true);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _CancelCommand ??= new DelegateCommand<object>(OnCancelCommand, p => true);
            }
        }

        /// <summary>
        /// Asks for confirmation, then stops any device import and deletes the whole playlist. The ids
        /// are captured before the dialog opens, so the callback acts on the playlist that was current
        /// when the command ran.
        /// </summary>
        public void OnCancelCommand(object obj)
        {
            var playListId = PlayListModel?.Uuid ?? "";
            var playListName = PlayListModel?.Name ?? "";

            DialogWindow dialog = new DialogWindow(true);
            var viewModel = dialog.DataContext as DialogBoxViewModel;
            if (viewModel != null)
            {
                viewModel.SetDialogType(DialogType.Edit);
                viewModel.Content = string.Format(ResourceDictionaryManager.GetResource("Program_CancelTip1") ?? "", "\"" + playListName + "\"");
                viewModel.ContentTip = ResourceDictionaryManager.GetResource("Program_CancelTip2");
                viewModel.TipsVisibility = Visibility.Visible;
                viewModel.ConfirmCallback = () =>
                {
                    // The import task is cancelled before the playlist is deleted, so the import does
                    // not keep writing into a playlist that is being removed.
                    if (ImportTask != null)
                    {//取消导入任务
                        ProgramImportFromDeviceTaskManager.Instance.CancelTask(ImportTask);
                    }
                    //删除节目
                    var deleteResult = PlayListService.Instance.DeletePlayList(playListId);
                    // The temp folder, named after the playlist, is removed only when the service
                    // reports that the delete succeeded. On failure nothing is cleaned up and no
                    // refresh is published.
                    if (deleteResult)
                    {
                        FileHelper.DeleteDirectory(Path.Combine(Config.CommonFolderHelper.TempFolder, playListName));
                        NLogHelper.LogDebug(LogModuleType.HMI, "节目测试：OnCancelCommand");
                        global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("PlayListRefresh", playListId, true), System.Windows.Threading.DispatcherPriority.DataBind);
                        // Unlike OnDeleteCommand, cancelling also publishes DeleteLocalMedia.
                        global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("DeleteLocalMedia"), System.Windows.Threading.DispatcherPriority.DataBind);
                    }
                };
                dialog.ShowDialog();
            }
        }

        public ICommand AgainImportCommand
        {
            get
            {
                return _againImportCommand ??= new DelegateCommand<object>(OnAgainImportCommand, p => true);
            }
        }

        /// <summary>
        /// Retries the import by taking the same task out of the manager, resetting it, and adding it
        /// back. The order matters because the task is re-added only after Reset.
        /// </summary>
        public void OnAgainImportCommand(object obj)
        {
            if (ImportTask == null)
            {
                NLogHelper.LogInfo(LogModuleType.HMI, "OnAgainImportCommand ImportTask is null");
                return;
            }
            ProgramImportFromDeviceTaskManager.Instance.RemoveTask(ImportTask);
            ImportTask.Reset();
            ProgramImportFromDeviceTaskManager.Instance.AddTask(ImportTask);
        }

        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand ??= new DelegateCommand<object>(OnDeleteCommand, p => true);
            }
        }

        public void OnDeleteCommand(object obj)
        {
            var playListId = PlayListModel?.Uuid ?? "";
            // This reads the playListModel field, while the line above reads the PlayListModel
            // property.
            var playListName = playListModel?.Name ?? "";

            var deleteResult = PlayListService.Instance.DeletePlayList(playListId);
            if (deleteResult)
            {
                FileHelper.DeleteDirectory(Path.Combine(Config.CommonFolderHelper.TempFolder, playListName));
                NLogHelper.LogDebug(LogModuleType.HMI, "节目测试：OnDeleteCommand");
                global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("PlayListRefresh", playListId, true), System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }

        public ICommand PublishingTaskCenterClickCommand
        {
            get
            {
                return _publishingTaskCenterClickCommand ??=
                            new DelegateCommand<object>(OnPublishingTaskCenterClickCommand, p => true);
            }
        }

        public void OnPublishingTaskCenterClickCommand(object obj)
        {
            global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("TaskCenterShowMessage", TableItemIndex.Publishing), System.Windows.Threading.DispatcherPriority.DataBind);
        }
        public ICommand PublishErrorTaskCenterClickCommand
        {
            get
            {
                return _publisherrorTaskCenterClickCommand ??=
                            new DelegateCommand<object>(OnPublishErrorTaskCenterClickCommand, p => true);
            }
        }
        public void OnPublishErrorTaskCenterClickCommand(object obj)
        {
            // Hides the error banner and brings back the scene toolbar before jumping to the Failure
            // tab.
            IsShowTaskError = false;
            IsShowSenceToolBar = true;
            global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("TaskCenterShowMessage", TableItemIndex.Failure), System.Windows.Threading.DispatcherPriority.DataBind);
        }

        public ICommand ToolbarCommand
        {
            get
            {
                return _toolbarCommand ??= new DelegateCommand<object>(OnToolbar, p => true);
            }
        }

        /// <summary>
        /// The parameter is matched against ProgramEditToolbarType by its string form. Any exception
        /// from the handlers is logged and swallowed, so a toolbar click never propagates an error to
        /// the UI.
        /// </summary>
        private void OnToolbar(object obj)
        {
            if (obj == null || playListModel == null)
            {
                NLogHelper.LogError(LogModuleType.HMI, "ProgramEdit OnToolbar obj or playListModel is null");
                return;
            }

            if (!Enum.TryParse(obj.ToString(), out ProgramEditToolbarType toolbarType))
            {
                NLogHelper.LogError(LogModuleType.HMI, $"ProgramEdit OnToolbar invalid enum value: {obj}");
                return;
            }

            try
            {
                switch (toolbarType)
                {
                    case ProgramEditToolbarType.Clear:
                        ClearWidgetContainers();
                        break;

                    case ProgramEditToolbarType.Delete:
                        OnDeleteWidgetContainer();
                        break;

                    case ProgramEditToolbarType.UpZorder:
                        UpSelectWidgetContainer();
                        break;

                    case ProgramEditToolbarType.DownZorder:
                        DownSelectWidgetContainer();
                        break;

                    case ProgramEditToolbarType.TopZorder:
                        TopSelectWidgetContainer();
                        break;

                    case ProgramEditToolbarType.BottomZorder:
                        BottomSelectWidgetContainer();
                        break;

                    // In SetSelectWidgetContainerLayout, -1 keeps the current value of that
                    // coordinate. Full sets the container to 0, 0 and the whole playlist size. After a
                    // height change, the text property panel is told about the new height.
                    case ProgramEditToolbarType.Full:
                        SetSelectWidgetContainerLayout(0, 0, (int)playListModel.Width, (int)playListModel.Height);
                        OnContainerLayoutHeightPropertyChanged((int)playListModel.Height);
                        break;

                    case ProgramEditToolbarType.VFull:
                        SetSelectWidgetContainerLayout(-1, 0, -1, (int)playListModel.Height);
                        OnContainerLayoutHeightPropertyChanged((int)playListModel.Height);
                        break;

                    case ProgramEditToolbarType.HFull:
                        SetSelectWidgetContainerLayout(0, -1, (int)playListModel.Width, -1);
                        break;

                    case ProgramEditToolbarType.VTop:
                        SetSelectWidgetContainerLayout(-1, 0, -1, -1);
                        break;

                    case ProgramEditToolbarType.VCenter:
                        HandleVerticalCenter();
                        break;

                    case ProgramEditToolbarType.VBottom:
                        HandleVerticalBottom();
                        break;

                    case ProgramEditToolbarType.HLeft:
                        SetSelectWidgetContainerLayout(0, -1, -1, -1);
                        break;

                    case ProgramEditToolbarType.HCenter:
                        HandleHorizontalCenter();
                        break;

                    case ProgramEditToolbarType.HRight:
                        HandleHorizontalRight();
                        break;

                    // Less, More, OriginalSize and AutoFit are accepted but do nothing here.
                    case ProgramEditToolbarType.Less:
                        break;

                    case ProgramEditToolbarType.More:
                        break;

                    case ProgramEditToolbarType.OriginalSize:
                        break;

                    case ProgramEditToolbarType.AutoFit:
                        break;

                    default:
                        NLogHelper.LogError(LogModuleType.HMI, $"ProgramEdit OnToolbar unknown toolbar type: {toolbarType}");
                        break;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.HMI, "ProgramEdit OnToolbar exception: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Only text and colour-text property panels react to a height change. Any other panel is left
        /// unchanged.
        /// </summary>
        private void OnContainerLayoutHeightPropertyChanged(int height)
        {
            if (CurrentControl?.DataContext is TextPropertyBaseViewModel textVm)
            {
                textVm.OnContainerLayoutHeightPropertyChanged(height);
            }
            else if (CurrentControl?.DataContext is ColorTextPropertyControlViewModel colorTextVm)
            {
                colorTextVm.OnContainerLayoutHeightPropertyChanged(height);
            }
        }
        private void HandleVerticalCenter()
        {

            // The height is stored as a string in the layout. If it does not parse as an int, the
            // container is not moved.
            if (ContainerSelected == null || playListModel == null || !int.TryParse(ContainerSelected.Layout.height, out var height))
            {
                NLogHelper.LogWarn(LogModuleType.HMI, "ProgramEdit HandleVerticalCenter ContainerSelected or playListModel is null or Layout.height is invalid");
                return;
            }

            // Integer division truncates the half height. For example, a playlist height of 1080 and a
            // container height of 101 give (int)(540 - 50) = 490.
            var y = (int)(playListModel.Height / 2d - height / 2);
            SetSelectWidgetContainerLayout(-1, y, -1, -1);
        }

        private void HandleVerticalBottom()
        {
            if (ContainerSelected == null || playListModel == null || !int.TryParse(ContainerSelected.Layout.height, out var height))
            {
                NLogHelper.LogWarn(LogModuleType.HMI, "ProgramEdit HandleVerticalBottom ContainerSelected or playListModel is null or Layout.height is invalid");
                return;
            }

            // Aligns the bottom edge. The y value can be negative when the container is taller than
            // the playlist.
            var y = (int)(playListModel.Height - height);
            SetSelectWidgetContainerLayout(-1, y, -1, -1);
        }


        private void HandleHorizontalCenter()
        {
            if (ContainerSelected == null || playListModel == null || !int.TryParse(ContainerSelected.Layout.width, out var width))
            {
                NLogHelper.LogWarn(LogModuleType.HMI, "ProgramEdit HandleHorizontalCenter ContainerSelected or playListModel is null or Layout.width is invalid");
                return;
            }

            // For example, a playlist width of 1920 and a container width of 600 give x = 960 - 300 =
            // 660.
            var x = (int)(playListModel.Width / 2d - width / 2);
            SetSelectWidgetContainerLayout(x, -1, -1, -1);
        }


        private void HandleHorizontalRight()
        {
            if (ContainerSelected == null || playListModel == null || !int.TryParse(ContainerSelected.Layout.width, out var width))
            {
                NLogHelper.LogWarn(LogModuleType.HMI, "ProgramEdit HandleHorizontalRight ContainerSelected or playListModel is null or Layout.width is invalid");
                return;
            }

            var x = (int)(playListModel.Width - width);
            SetSelectWidgetContainerLayout(x, -1, -1, -1);
        }

        /// <summary>
        /// Asks for confirmation first. Previews are disposed before the list is cleared, because their
        /// Uuids are read from the containers that are about to be removed.
        /// </summary>
        private void ClearWidgetContainers()
        {
            if (SelectedSceneListItem == null) return;
            DialogWindow dialog = new DialogWindow(true);
            var viewModel = dialog.DataContext as DialogBoxViewModel;
            if (viewModel != null)
            {
                viewModel.SetDialogType(DialogType.Delete);
                viewModel.Content = ResourceDictionaryManager.GetResource("PlayList_Edit_ClearTip");
                viewModel.ConfirmCallback = () =>
                {
                    foreach (var widget in SelectedSceneListItem.Page.WidgetContainers)
                    {
                        PreviewManager.Instance.DisposeWidgetContainerPreview(widget.Uuid.ToString());
                    }
                    SelectedSceneListItem.Page.WidgetContainers.Clear();
                    // The selection is cleared so that nothing still refers to a container that has
                    // been removed.
                    SelectedWidgetItem = null;
                    ContainerSelected = null;
                    SaveData(true);
                    ProgramRealTimeCheck();
                    HideTextEdit();
                };
                dialog.ShowDialog();
            }
            // Raised whether or not the dialog was confirmed.
            RaisePropertyChanged("ClearIsEnabled");
        }

        /// <summary>
        /// 将选中的控件指定索引上移，互相交换索引位置
        /// </summary>
        internal void UpSelectWidgetContainer()
        {
            if (SelectedSceneListItem == null || ContainerSelected == null) return;
            //控件排序顺序及所有层级
            List<int> ZorderList = new List<int>();
            // ZorderList holds the z-orders of the containers on the selected page. It is not empty
            // here, since ContainerSelected is assumed to be on this page; on an empty list, Max would
            // throw.
            GetZOrderList(ZorderList, SelectedSceneListItem);

            //如果已经在顶层 就返回
            if (ZorderList.Max() == ContainerSelected.ZOrder)
            {
                return;
            }

            //调整上个级别的zorder
            int UpWmZorder = ZorderList.Where(x => x > ContainerSelected.ZOrder).Min();
            // If two containers share this z-order, only the first one is swapped.
            WidgetContainerData UpWm = SelectedSceneListItem.Page.WidgetContainers.FirstOrDefault(i => i.ZOrder == UpWmZorder);
            if (UpWm != null)
            {
                ExchangeZOrder(UpWm, ContainerSelected, SelectedSceneListItem.Page.WidgetContainers);
                SaveData(true);
            }
        }

        /// <summary>
        /// 将选中的控件指定索引下移，互相交换索引位置
        /// </summary>
        internal void DownSelectWidgetContainer()
        {
            if (SelectedSceneListItem == null || ContainerSelected == null) return;
            //控件排序顺序及所有层级
            List<int> ZorderList = new List<int>();
            GetZOrderList(ZorderList, SelectedSceneListItem);
            //如果已经在底层 就返回
            if (ZorderList.Min() == ContainerSelected.ZOrder)
            {
                return;
            }

            //调整下个级别的zorder
            int DownWmZorder = ZorderList.Where(x => x < ContainerSelected.ZOrder).Max();
            WidgetContainerData DownWm = SelectedSceneListItem.Page.WidgetContainers.FirstOrDefault(i => i.ZOrder == DownWmZorder);
            if (DownWm != null)
            {
                ExchangeZOrder(DownWm, ContainerSelected, SelectedSceneListItem.Page.WidgetContainers);
                SaveData(true);
            }
        }
        /// <summary>
        /// 将选中控件置顶 交换ZOrder
        /// </summary>
        internal void TopSelectWidgetContainer()
        {
            if (SelectedSceneListItem == null || ContainerSelected == null) return;
            //控件排序顺序及所有层级
            List<int> ZorderList = new List<int>();
            GetZOrderList(ZorderList, SelectedSceneListItem);

            //如果已经在顶层 就返回
            //ZOrder规则由小到大就是由底到上
            if (ZorderList.Max() == ContainerSelected.ZOrder)
            {
                return;
            }

            // Lists every z-order above the selected one in ascending order, for example [3, 5, 8]
            // when the selected container is at 2. ExchangeZOrderList then walks the selected
            // container up through each of these.
            List<int> NewLayerList = new List<int>();
            //从小到大排序 
            foreach (int zorder in (from x in ZorderList where (x > ContainerSelected.ZOrder) orderby x ascending select x))
            {
                NewLayerList.Add(zorder);
            }
            ExchangeZOrderList(NewLayerList, ContainerSelected, SelectedSceneListItem.Page.WidgetContainers);

            SaveData(true);
        }

        /// <summary>
        /// 将选中控件置底 交换ZOrder
        /// </summary>
        internal void BottomSelectWidgetContainer()
        {
            if (SelectedSceneListItem == null || ContainerSelected == null) return;
            //控件排序顺序及所有层级
            List<int> ZorderList = new List<int>();
            GetZOrderList(ZorderList, SelectedSceneListItem);

            //如果已经在底层 就返回
            if (ZorderList.Min() == ContainerSelected.ZOrder)
            {
                return;
            }

            //重新计算ZOrder
            List<int> NewLayerList = new List<int>();
            //从大到小排序 
            foreach (int zorder in (from x in ZorderList where (x < ContainerSelected.ZOrder) orderby x descending select x))
            {
                NewLayerList.Add(zorder);
            }
            ExchangeZOrderList(NewLayerList, ContainerSelected, SelectedSceneListItem.Page.WidgetContainers);

            SaveData(true);
        }

        #region 界面交互命令

        /// <summary>
        /// Each matched container trades ZOrder with newWC, so newWC's value changes on every pass.
        /// Example: newWC=5, list [1,3] with A at 1 and B at 3: after A, newWC=1 and A=5; after B,
        /// newWC=3 and B=1. Values with no matching container are skipped.
        /// </summary>
        private static void ExchangeZOrderList(List<int> zOrderListTemp, WidgetContainerData newWC, ObservableCollection<WidgetContainerData> widgetContainerDatas)
        {
            foreach (var zOrder in zOrderListTemp)
            {
                var wc = widgetContainerDatas.FirstOrDefault(i => i.ZOrder == zOrder);
                if (wc != null)
                {
                    ExchangeZOrder(wc, newWC);
                }
            }
            // Re-sort by ZOrder so the collection order matches the swapped layer values.
            widgetContainerDatas.Sort(x => x.ZOrder);
        }

        /// <summary>
        /// 交换两个容器大小 zorder 
        /// </summary>
        /// <param name="oldWC"></param>
        /// <param name="newWC"></param>
        private static void ExchangeZOrder(WidgetContainerData oldWC, WidgetContainerData newWC, ObservableCollection<WidgetContainerData> containers = null)
        {
            (newWC.ZOrder, oldWC.ZOrder) = (oldWC.ZOrder, newWC.ZOrder);

            // 同步更新容器预览层级
            Brireria.UI.Program.qt.PreviewManager.Instance.GetContainerPreview(oldWC.Uuid.ToString())?.SetWidgetZ(oldWC.ZOrder);
            // Keep the preview layers in step with the data. A container with no preview is
            // skipped through the null check.
            Brireria.UI.Program.qt.PreviewManager.Instance.GetContainerPreview(newWC.Uuid.ToString())?.SetWidgetZ(newWC.ZOrder);

            // Positions in the collection are swapped only when a collection is passed. The
            // default of null changes ZOrder only.
            if (containers != null)
            {
                ExchangeContainerPosition(oldWC, newWC, containers);
            }
        }

        /// <summary>
        /// 交换两个容器元素的位置
        /// </summary>
        /// <param name="container1">容器1</param>
        /// <param name="container2">容器2</param>
        /// <param name="containers">容器集合</param>
        private static void ExchangeContainerPosition(WidgetContainerData container1, WidgetContainerData container2, ObservableCollection<WidgetContainerData> containers)
        {
            if (container1 == null || container2 == null || containers == null)
            {
                NLogHelper.LogDebug(LogModuleType.Project, $"交换容器位置失败: 参数为空 - container1={container1 != null}, container2={container2 != null}, containers={containers != null}");
                return;
            }

            // IndexOf uses equality on the container instances. A container that is not in this
            // collection gives -1 and ends the swap.
            int index1 = containers.IndexOf(container1);
            int index2 = containers.IndexOf(container2);

            if (index1 == -1 || index2 == -1)
            {
                NLogHelper.LogDebug(LogModuleType.Project, $"交换容器位置失败: 容器不在集合中 - index1={index1}, index2={index2}, container1.Uuid={container1.Uuid}, container2.Uuid={container2.Uuid}");
                return;
            }

            // Swapping an item with itself would do two needless Moves, so it is skipped.
            if (index1 == index2)
            {
                NLogHelper.LogDebug(LogModuleType.Project, $"交换容器位置取消: 同一元素无需交换 - index={index1}, container.Uuid={container1.Uuid}");
                return;
            }

            // 检查集合状态，避免并发修改导致的问题
            int originalCount = containers.Count;
            NLogHelper.LogDebug(LogModuleType.Project, $"开始交换容器位置: index1={index1}, index2={index2}, count={originalCount}, container1.Uuid={container1.Uuid}, container2.Uuid={container2.Uuid}");

            try
            {
                // A swap is done as two Moves. Example with index1=4 and index2=1: Move(4,1) puts
                // container1 at 1 and shifts container2 to 2 (index2+1). Move(2,4) then puts
                // container2 at 4. Every other item returns to its old index.
                if (index1 > index2)
                {
                    // index1 > index2 的情况
                    if (index1 >= containers.Count || index2 >= containers.Count || containers.Count != originalCount)
                    {
                        NLogHelper.LogInfo(LogModuleType.Project, $"交换容器位置失败: 第一次 Move 前检查失败 - index1={index1}, index2={index2}, currentCount={containers.Count}, originalCount={originalCount}");
                        return;
                    }
                    containers.Move(index1, index2);
                    NLogHelper.LogDebug(LogModuleType.Project, $"第一次 Move 完成: ({index1} -> {index2})");

                    // The count is checked again between the Moves. If the collection changed in
                    // between, the swap stops half done rather than moving the wrong item.
                    if (index1 >= containers.Count || containers.Count != originalCount)
                    {
                        NLogHelper.LogInfo(LogModuleType.Project, $"交换容器位置失败: 第二次 Move 前检查失败 - index1={index1}, currentCount={containers.Count}, originalCount={originalCount}");
                        return;
                    }
                    containers.Move(index2 + 1, index1);
                    NLogHelper.LogDebug(LogModuleType.Project, $"第二次 Move 完成: ({index2 + 1} -> {index1}), 交换成功");
                }
                else
                {
                    // index1 < index2 的情况
                    if (index2 >= containers.Count || index1 >= containers.Count || containers.Count != originalCount)
                    {
                        NLogHelper.LogInfo(LogModuleType.Project, $"交换容器位置失败: 第一次 Move 前检查失败 - index1={index1}, index2={index2}, currentCount={containers.Count}, originalCount={originalCount}");
                        return;
                    }
                    // This is the mirror case. Example with index1=1 and index2=4: Move(4,1) puts
                    // container2 at 1 and pushes container1 to 2 (index1+1). Move(2,4) then sends
                    // container1 to 4.
                    containers.Move(index2, index1);
                    NLogHelper.LogDebug(LogModuleType.Project, $"第一次 Move 完成: ({index2} -> {index1})");

                    // This is the same recheck as above, for the mirror case. A failure here
                    // leaves only the first Move applied.
                    if (index2 >= containers.Count || containers.Count != originalCount)
                    {
                        NLogHelper.LogInfo(LogModuleType.Project, $"交换容器位置失败: 第二次 Move 前检查失败 - index2={index2}, currentCount={containers.Count}, originalCount={originalCount}");
                        return;
                    }
                    containers.Move(index1 + 1, index2);
                    NLogHelper.LogDebug(LogModuleType.Project, $"第二次 Move 完成: ({index1 + 1} -> {index2}), 交换成功");
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Only an index that is out of range is caught and logged. Any other exception
                // from Move still propagates.
                NLogHelper.LogError(LogModuleType.Project, $"交换容器位置时索引越界: index1={index1}, index2={index2}, count={containers.Count}", ex);
            }
        }
        /// <summary>
        /// 获取zOrder列表用于比较
        /// </summary>
        private static void GetZOrderList(List<int> zOrderList, SceneData sceneData)
        {
            foreach (var item in sceneData.Page.WidgetContainers)
            {
                if (item != null)
                {
                    zOrderList.Add(item.ZOrder);
                }
            }
        }

        /// <summary>
        /// 设置大小坐标，播控内容发生变化，需要重新加载
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void SetSelectWidgetContainerLayout(int x = -1, int y = -1, int width = -1, int height = -1)
        {
            if (ContainerSelected is null)
            {
                return;
            }
            ContainerPreview containerPreview = PreviewManager.Instance.GetContainerPreview(ContainerSelected.Uuid.ToString());
            // -1 means "leave this field unchanged". For that reason a real coordinate or size of
            // -1 cannot be set through this method.
            if (x != -1)
            {
                ContainerSelected.Layout.x = x.ToString();
                containerPreview?.SetWidgetX(x);
            }

            if (y != -1)
            {
                ContainerSelected.Layout.y = y.ToString();
                containerPreview?.SetWidgetY(y);
            }

            if (width != -1)
            {
                ContainerSelected.Layout.width = width.ToString();
                containerPreview?.SetWidgetWidth(width);
            }

            if (height != -1)
            {
                ContainerSelected.Layout.height = height.ToString();
                containerPreview?.SetWidgetHeight(height);
            }
            // The layout is saved before the drag-changed handler runs, so that handler sees
            // values that are already persisted.
            SaveData();
            WidgetLayout widgetLayout = new WidgetLayout();
            // Layout values are stored as strings. They are parsed with the current culture and
            // then truncated, so "12.7" becomes 12.
            widgetLayout.X = (int)Convert.ToSingle(ContainerSelected.Layout.x);
            widgetLayout.Y = (int)Convert.ToSingle(ContainerSelected.Layout.y);
            widgetLayout.Width = (int)Convert.ToSingle(ContainerSelected.Layout.width);
            widgetLayout.Height = (int)Convert.ToSingle(ContainerSelected.Layout.height);
            // Pressed and Released get the same layout, which reports the change as a finished
            // move with no drag in between.
            OnDragInfoChanged(new DragInfoChangedResult()
            {
                Id = ContainerSelected.Uuid.ToString(),
                Released = widgetLayout,
                Pressed = widgetLayout
            });
        }
        #endregion 界面交互命令

        #region 绑定命令

        /// <summary>
        /// 播放预览节目
        /// </summary>
        public ICommand ProgramPreviewCommand => _programPreviewCommand ?? (_programPreviewCommand = new DelegateCommand<object>(OnProgramProgramPreviewCommand));

        private void OnProgramProgramPreviewCommand(object obj)
        {
            // Preview needs both a program and a selected scene. Without one, nothing is tracked
            // or started.
            if (playListModel == null || SelectedSceneListItem == null) return;

            TrackProgramManagement(Base.TrackingPoint.Models.Enums.ProgramManagementOperationType.PreviewProgram, playListModel.Name, true, string.Empty);

            //用于直接预览播放按钮
            Brireria.Core.Program.Publish.Preview.TryStartOrActivatePreview(playListModel, DeviceModel, _selectSceneIndex);
        }

        #endregion 绑定命令

        public bool PreviewingIsEnabled
        {
            get { return true; }
            set { }
        }
        public bool IsJT
        {
            get => _isJT;
            set => SetProperty(ref _isJT, value);
        }


        /// <summary>
        /// 局部更新
        /// </summary>
        public ICommand PartialUpdateCommand =>
            _partialUpdateCommand ?? (_partialUpdateCommand = new DelegateCommand<object>(OnPartialUpdateCommand));

        private void OnPartialUpdateCommand(object obj)
        {
            // A device that is still requesting or is disabled triggers the login action instead
            // of opening the partial update dialog.
            if (_deviceModel.Status == DeviceStatus.Offline || DeviceModel.Status == DeviceStatus.OnlineNotLogged)
            {
                LoginAction?.Invoke();
                return;
            }
            PartialUpdateView view = new PartialUpdateView();
            if (view.DataContext is PartialUpdateViewModel vm)
            {
                view.ShowDialog();
                // Only a confirmed dialog publishes. Cancelling or closing it leaves everything
                // unchanged.
                if (view.DialogResult == true)
                {
                    //执行选中的snIndex内容
                    if (this.PlayListModel != null)
                    {
                        // Partial update is published only for JtPlayListData. Other program types
                        // do nothing here.
                        if (this.PlayListModel is JtPlayListData jtPlayListData)
                        {

                            // The flags are set on a copy, so the program being edited is never
                            // marked as a partial update.
                            JtPlayListData pllData = jtPlayListData.CopyObject();
                            pllData.IsPartialUpdate = true;
                            pllData.PartialUpdateID = vm.GetCheckedCount();
                            OnPublishCommand(pllData);
                        }
                    }
                }
            }
        }

        #region 分辨率调整

        public bool IsShowResolutionTip
        {
            get { return this._isShowResolutionTip; }
            set
            {
                // Only real changes are logged. SetProperty still runs on every set.
                if (this._isShowResolutionTip != value)
                {
                    NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: IsShowResolutionTip 状态变化，从 {this._isShowResolutionTip} 变为 {value}");
                }
                SetProperty(ref _isShowResolutionTip, value);
            }
        }
        /// <summary>
        /// 检查分辨率与设备分辨率是否一致
        /// </summary>
        /// <param name="playListData">可选节目；未传则使用当前编辑的 <see cref="PlayListModel"/>，避免发布回调时误用仍为旧库尺寸的内存节目</param>
        public void CheckResolutionIsAdaptive(DeviceModel deviceModel, PlayListData playListData = null)
        {
            // An explicit program takes priority over PlayListModel. Callers pass it when
            // PlayListModel may still hold the old stored size.
            var playList = playListData ?? PlayListModel;
            NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: 开始检查分辨率，DeviceModel={(deviceModel != null ? $"{deviceModel.Sn}({deviceModel.Width}x{deviceModel.Height})" : "null")}，使用的节目数据={(playList != null ? $"{playList.Uuid}({playList.Width}x{playList.Height})" : "null")}，传入的playListData={(playListData != null ? $"{playListData.Uuid}({playListData.Width}x{playListData.Height})" : "null")}，当前PlayListModel={(PlayListModel != null ? $"{PlayListModel.Uuid}({PlayListModel.Width}x{PlayListModel.Height})" : "null")}");

            if (deviceModel == null || playList == null)
            {
                NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: CheckResolutionIsAdaptive DeviceModel or playList is null，DeviceModel={deviceModel != null}，playList={playList != null}");
                return;
            }

            bool resolutionMismatch = (deviceModel.Width != playList.Width || deviceModel.Height != playList.Height);
            // The tip appears only when width or height differs and the import status is Normal. A
            // program whose import is not Normal never shows the tip, even when the sizes differ.
            bool canShow = resolutionMismatch && (playList.ImportTaskStatus == (int)ProgramImportFromDeviceTaskStatus.ImportSuccess);

            NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: CheckResolutionIsAdaptive 结果 resolutionMismatch={resolutionMismatch}(设备:{deviceModel.Width}x{deviceModel.Height}，节目:{playList.Width}x{playList.Height})，ImportTaskStatus={playList.ImportTaskStatus}，canShow={canShow}");
            IsShowResolutionTip = canShow;
            NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: 分辨率检查完成，IsShowResolutionTip={IsShowResolutionTip}");
        }

        /// <summary>
        /// 设备分辨率变更：重新检查分辨率提示
        /// </summary>
        private void OnDeviceScreenResolutionChanged(object sender, global::Base.MessageCenter.MessageEventArgs message)
        {
            // Messages carrying any other payload type are ignored.
            if (!(message.Data is DeviceResolutionChangedMessage msg))
            {
                return;
            }
            NLogHelper.LogDebug(LogModuleType.Project, $"分辨率提示刷新: 收到设备分辨率变更消息 sn={msg.Sn} size={msg.Width}x{msg.Height} 当前设备={_deviceModel?.Sn ?? "null"}");

            if (_deviceModel == null || PlayListModel == null)
            {
                return;
            }
            // Resolution changes for other devices are ignored. The serial numbers are compared
            // exactly, so case matters.
            if (!string.Equals(_deviceModel.Sn, msg.Sn, StringComparison.Ordinal))
            {
                return;
            }
            NLogHelper.LogDebug(LogModuleType.Project, "分辨率提示刷新: 命中当前设备，执行 CheckResolutionIsAdaptive sn=" + _deviceModel.Sn);
            CheckResolutionIsAdaptive(_deviceModel, PlayListModel);
        }

        public ICommand CloseResolutionTip
        {
            get
            {
                // A new command object is built on each get.
                return new DelegateCommand<object>(
                                obj =>
                                {
                                    NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: 用户关闭分辨率提示，PlayListModel={(PlayListModel == null ? "null" : PlayListModel.Uuid ?? "")}");
                                    IsShowResolutionTip = false;
                                },
                                arg => true
                            );
            }
        }

        public event Action<PlayListData> ProgramChanged;

        /// <summary>
        /// 修改节目分辨率
        /// </summary>

        public ICommand ChangeResolution
        {
            get
            {
                return new DelegateCommand<object>(
                                obj =>
                                {
                                    // The tip is hidden first, so it also disappears when the
                                    // method returns early below.
                                    IsShowResolutionTip = false;
                                    if (DeviceModel == null || PlayListModel == null)
                                    {
                                        NLogHelper.LogInfo(LogModuleType.Project, "ChangeResolution DeviceModel or PlayListModel is null");
                                        return;
                                    }

                                    // 计算最新偏移量
                                    double offsethronew = Convert.ToDouble(DeviceModel.Height) / Convert.ToDouble(PlayListModel.Height);
                                    // The scale factors must be taken before the program size is
                                    // overwritten. Example: device 1920x1080 and program 960x540
                                    // give factors of 2 and 2. A program width or height of 0
                                    // gives an infinite factor, and converting that to int in
                                    // SetXYWH throws.
                                    double offsetwronew = Convert.ToDouble(DeviceModel.Width) / Convert.ToDouble(PlayListModel.Width);
                                    PlayListModel.Height = Convert.ToDouble(DeviceModel.Height);
                                    PlayListModel.Width = Convert.ToDouble(DeviceModel.Width);
                                    NLogHelper.LogInfo(LogModuleType.Project, $"DeviceModel.Height={DeviceModel.Height},DeviceModel.Width={DeviceModel.Width} ");

                                    // 更新xywh
                                    UpdateXYWH(PlayListModel, offsetwronew, offsethronew);
                                    string changeDiagnostics = $"ChangeResolution Uuid={PlayListModel.Uuid} 目标分辨率={PlayListModel.Width}x{PlayListModel.Height} 设备={DeviceModel.Width}x{DeviceModel.Height}";
                                    NLogHelper.LogInfo(LogModuleType.Project, $"{changeDiagnostics} | 步骤1 UpdateXYWH 后内存分辨率={PlayListModel.Width}x{PlayListModel.Height}");

                                    bool ok_saveUpdatePlayList = UpdatePlayList();
                                    NLogHelper.LogInfo(LogModuleType.Project, $"{changeDiagnostics} | 步骤2 UpdatePlayList 结果={(ok_saveUpdatePlayList ? "成功" : "失败")} 当前内存分辨率={PlayListModel?.Width}x{PlayListModel?.Height}");

                                    if (!ok_saveUpdatePlayList)
                                    {
                                        NLogHelper.LogInfo(LogModuleType.Project, $"实时更新节目数据失败");
                                    }
                                    else
                                    {
                                        ProgramChanged?.Invoke(PlayListModel);
                                    }

                                    // LoadParams runs only after a successful save. Merging data
                                    // from the store after a failed save would bring back the old
                                    // resolution.
                                    if (ok_saveUpdatePlayList)
                                    {
                                        TrackMediaEdit(Base.TrackingPoint.Models.Enums.MediaTypeManagerOperationType.ChangeScreenResolution, string.Empty, $"{PlayListModel.Width}x{PlayListModel.Height}");
                                        NLogHelper.LogInfo(LogModuleType.Project, $"{changeDiagnostics} | 步骤3 调用 LoadParams(index={_selectSceneIndex})（库已为新分辨率后再合并）");
                                        LoadParams(PlayListModel, _selectSceneIndex);
                                        NLogHelper.LogInfo(LogModuleType.Project, $"{changeDiagnostics} | 步骤4 收尾前内存分辨率={PlayListModel?.Width}x{PlayListModel?.Height}");
                                    }
                                    else
                                    {
                                        NLogHelper.LogWarn(LogModuleType.Project, $"{changeDiagnostics} | 步骤3 跳过 LoadParams：保存失败时合并库数据会用旧分辨率覆盖当前内存");
                                    }

                                    // 切换完分辨率之后，更新关联节目，避免ChangeResolution后未重新选择节目时，无法更新关联节目
                                    if (PlayListModel != null)
                                    {
                                        NLogHelper.LogInfo(LogModuleType.Project, $"修改节目分辨率，更新关联关系Sn=" + DeviceModel.Sn + ",Uuid=" + PlayListModel.Uuid);
                                        ClearRelatedProgramsAction?.Invoke();
                                        TopSelectedRelatedProgramAction?.Invoke(PlayListModel.Uuid);
                                        // The program is linked to this device's serial number
                                        // even when the device did not select it again after the
                                        // resize.
                                        NormalSingleton<PlayListService>.Instance.UpdateDeviceRelatedProgram(DeviceModel.Sn, PlayListModel.Uuid, 0);
                                    }
                                },
                                arg => true
                            );
            }
        }

        private static void UpdateXYWH(PlayListData playListData, double offsetw, double offseth)
        {
            // Lists are copied so the loops walk a fixed snapshot of the scenes, containers and
            // widgets.
            List<SceneData> sceneDatas = playListData.SceneItems.ToList();
            foreach (var sceneData in sceneDatas)
            {
                List<WidgetContainerData> containerDatas = sceneData.Page.WidgetContainers.ToList();
                foreach (WidgetContainerData containerData in containerDatas)
                {
                    SetXYWH(containerData.Layout, offsetw, offseth, playListData.Height, playListData.Width);
                    var widgets = containerData.Contents.Widgets.ToList();
                    foreach (var widget in widgets)
                    {
                        var rt = widget.Metadata as RealTimeMediaInfo;
                        if (rt != null)
                        {
                            // Real-time media takes the height after scaling, because SetXYWH has
                            // already run for this container.
                            rt._height = Convert.ToInt32(containerData.Layout.height);
                            rt.CalcRTVisible();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 更新xywh的值
        /// </summary>
        private static void SetXYWH(Layout layout, double offsetw, double offseth, double height, double width)
        {
            // The limits below use the new screen size but the old x, y, width and height, because
            // Setxyzwh scales those last. Example: new width 1920 and old container width 960 give
            // XMax 960.
            layout.screenHeight = height;
            layout.screenWidth = width;
            layout.XMax = Convert.ToInt32(Math.Ceiling(layout.screenWidth - Convert.ToDouble(layout.width)));
            layout.YMax = Convert.ToInt32(Math.Ceiling(layout.screenHeight - Convert.ToDouble(layout.height)));
            layout.WMax = Convert.ToInt32(Math.Ceiling(layout.screenWidth - Convert.ToDouble(layout.x)));
            layout.HMax = Convert.ToInt32(Math.Ceiling(layout.screenHeight - Convert.ToDouble(layout.y)));
            // Each value is scaled and then rounded by Convert.ToInt32, which rounds halves to
            // even: 2.5 becomes 2 and 3.5 becomes 4.
            layout.Setxyzwh((Convert.ToInt32(Convert.ToDouble(layout.x) * offsetw)).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."),
                            (Convert.ToInt32(Convert.ToDouble(layout.y) * offseth)).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."),
                            (Convert.ToInt32(Convert.ToDouble(layout.width) * offsetw)).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."),
                            (Convert.ToInt32(Convert.ToDouble(layout.height) * offseth)).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."));
        }

        #endregion 分辨率调整

        #region 滚动条

        public double BorderScrollSpeed
        {
            get { return _borderScrollSpeed; }
            set
            {
                // The border scroll speed is applied only when the value actually changes.
                if (SetProperty(ref _borderScrollSpeed, value))
                {
                    SetBorderScrollSpeed(value);
                }
            }
        }

        public double BorderWidth
        {
            get { return _borderWidth; }
            set
            {
                // The border width is applied only when the value actually changes.
                if (SetProperty(ref _borderWidth, value))
                {
                    SetBorderWidth(value);
                }
            }
        }

        #endregion 滚动条

        #region 属性申明

        /// <summary>
        /// 边框主背景
        /// </summary>
        public string FirstBColor
        {
            get => _firstBColor;
            set
            {
                if (SetProperty(ref _firstBColor, value))
                    SetFirstColor(value);
            }
        }

        /// <summary>
        /// 边框副背景
        /// </summary>
        public string SecondBColor
        {
            get => _secondBColor;
            set
            {
                if (SetProperty(ref _secondBColor, value))
                    SetSecondColor(value);
            }
        }

        /// <summary>
        /// 边框一级类型
        /// </summary>
        public ObservableCollection<MemberValue> BorderTypes
        {
            get => _borderTypes;
            set => SetProperty(ref _borderTypes, value);
        }

        /// <summary>
        /// 边框一级类型选中项
        /// </summary>
        public MemberValue BorderTypeSelected
        {
            get => _borderTypeSelected;
            set
            {
                if (SetProperty(ref _borderTypeSelected, value))
                {
                    if (value != null)
                        SetPropertyBorderType(value);
                }
            }
        }


        /// <summary>
        /// 边框二级类型
        /// </summary>
        public ObservableCollection<MemberValue> BorderStyles
        {
            get => _borderStyles;
            set => SetProperty(ref _borderStyles, value);
        }

        /// <summary>
        /// 边框二级类型选中项
        /// </summary>
        public MemberValue BorderStylesSelected
        {
            get => _borderStylesSelected;
            set
            {
                if (SetProperty(ref _borderStylesSelected, value))
                {
                    SetBorderStyle(value);
                }
            }
        }

        /// <summary>
        /// 自定义图片边框
        /// </summary>
        public ObservableCollection<MemberValue> PatternStyles
        {
            get => _patternStyles;
            set => SetProperty(ref _patternStyles, value);
        }

        /// <summary>
        /// 自定义图片边框选中项
        /// </summary>
        public MemberValue PatternStylesSelected
        {
            get => _patternStylesSelected;
            set
            {
                if (SetProperty(ref _patternStylesSelected, value))
                {
                    SetPatternBorder(value);
                }
            }
        }

        /// <summary>
        /// 画面循环方向顺时针
        /// </summary>
        public bool IsClockWise
        {
            get => _isClockWise;
            set
            {
                SetProperty(ref _isClockWise, value);
            }
        }

        /// <summary>
        /// 画面循环方向逆时针
        /// </summary>
        public bool IsAntiClockWise
        {
            get => _isAntiClockWise;
            set
            {
                SetProperty(ref _isAntiClockWise, value);
            }
        }

        /// <summary>
        /// 是否显示边框标题
        /// </summary>
        public bool IsHasBorder
        {
            get => _isHasBorder;
            set
            {
                SetProperty(ref _isHasBorder, value);
            }
        }

        /// <summary>
        /// 是否显示边框颜色标题
        /// </summary>
        public bool IsHasBorderColor
        {
            get => _isHasBorderColor;
            set
            {
                SetProperty(ref _isHasBorderColor, value);
            }
        }


        /// <summary>
        /// 边框流动方向切换
        /// </summary>
        public ICommand BorderMoveTypeChangeCommand =>
            new DelegateCommand<object>(OnBorderMoveTypeChange, (arg) =>
            {
                return true;
            });

        #endregion

        #region 方法申明+++

        private void OnBorderMoveTypeChange(object obj)
        {
            // The command parameter is a string: "0" means clockwise and any other string means
            // anticlockwise. Non-string parameters are ignored.
            if (obj is string clockWise)
            {
                var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
                // Model changes are made only when a preview exists for the selected container.
                // The same guard is used in the setters below, so without a preview nothing is
                // changed or saved.
                if (pre != null)
                {
                    //clockWise 0 顺时针 1逆时针
                    ContainerSelected.Border.Effects.MoveType = clockWise == "0" ? MoveType.CLOCK_WISE : MoveType.ANTI_CLOCK_WISE;
                    pre?.SetWidgetBorderDirection(clockWise == "0" ? 0 : 1);
                    SaveData();
                }
            }
        }

        /// <summary>
        /// 设置首背景颜色
        /// </summary>
        /// <param name="color"></param>
        private void SetFirstColor(string color)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null)
            {
                // An empty colour becomes fully transparent ARGB, so the model never stores an
                // empty colour string.
                var newColor = string.IsNullOrEmpty(color) ? ("#" + "00000000") : color;
                ContainerSelected.Border.BackgroundColor = newColor;
                pre?.SetWidgetBorderBackColor(newColor);
                SaveData();
            }
        }

        /// <summary>
        /// 设置次背景颜色
        /// </summary>
        /// <param name="color"></param>
        private void SetSecondColor(string color)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null)
            {
                var newColor = string.IsNullOrEmpty(color) ? "#00000000" : color;
                ContainerSelected.Border.ForegroundColor = newColor;
                pre?.SetWidgetBorderGraColor(newColor);
                SaveData();
            }
        }

        /// <summary>
        /// 设置边框边宽
        /// </summary>
        /// <param name="width"></param>
        private void SetBorderWidth(double width)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null)
            {
                var bWidth = Convert.ToInt32(width);
                ContainerSelected.Border.Width = bWidth;
                // The model keeps the rounded width as entered, but the preview is never given a
                // width below 1.
                pre?.SetWidgetBorderWidth(bWidth < 1 ? 1 : bWidth);
                SaveData();
            }
        }

        /// <summary>
        /// 设置边框流动速度
        /// </summary>
        /// <param name="scrollSpeed"></param>
        private void SetBorderScrollSpeed(double scrollSpeed)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null)
            {
                var bSpeed = Convert.ToInt32(scrollSpeed);
                ContainerSelected.Border.Effects.Speed = bSpeed;
                pre?.SetWidgetBorderScrollSpeed(bSpeed);
                SaveData();
            }
        }

        /// <summary>
        /// 设置选中图片边框
        /// </summary>
        /// <param name="patternStylesSelected"></param>
        private void SetPatternBorder(MemberValue patternStylesSelected)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null && patternStylesSelected != null)
            {
                var bWidth = patternStylesSelected.PatternBorderWidth;
                PatternBorderEntry patternDef = default;
                // A pattern with no width of its own (0 or less) falls back to the catalogue width
                // for its Mvalue. If that lookup fails, the width stays as it was.
                if (bWidth <= 0 && PatternBorderCatalog.TryGetByMvalue(patternStylesSelected.Mvalue, out patternDef))
                    bWidth = patternDef.BorderWidth;
                //保存源文件
                ContainerSelected.Border.OriginalBorderSource = patternStylesSelected.ImagePath;
                ContainerSelected.Border.Width = bWidth;
                ContainerSelected.Border.Style = patternStylesSelected.Mvalue;
                ContainerSelected.Border.BorderSource = patternStylesSelected.ImagePath;
                pre?.SetWidgetBorderType(patternStylesSelected.Mvalue, patternStylesSelected.ImagePath);
                pre?.SetWidgetBorderWidth(bWidth);
                SaveData();
            }
        }

        /// <summary>
        /// 选中二级类型
        /// </summary>
        /// <param name="borderStylesSelected"></param>
        private void SetBorderStyle(MemberValue borderStylesSelected)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null && borderStylesSelected != null)
            {
                ContainerSelected.Border.BorderSource = borderStylesSelected.ImagePath;
                //保存源文件
                ContainerSelected.Border.OriginalBorderSource = borderStylesSelected.ImagePath;
                ContainerSelected.Border.Style = borderStylesSelected.Mvalue;

                // Switching style carries the current colours and width over to the new style
                // rather than resetting them.
                ContainerSelected.Border.BackgroundColor = FirstBColor;
                ContainerSelected.Border.ForegroundColor = SecondBColor;

                var bWidth = Convert.ToInt32(BorderWidth);
                ContainerSelected.Border.Width = bWidth;

                pre?.SetWidgetBorderType(borderStylesSelected.Mvalue, borderStylesSelected.ImagePath);
                pre?.SetWidgetBorderWidth(bWidth < 1 ? 1 : bWidth);
                pre?.SetWidgetBorderBackColor(FirstBColor);
                pre?.SetWidgetBorderGraColor(SecondBColor);
                SaveData();
            }
        }

        /// <summary>
        /// 选中边框一级类型
        /// </summary>
        /// <param name="borderTypeSelected"></param>
        private void SetPropertyBorderType(MemberValue borderTypeSelected)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            // Mvalue 0 means no border, 1 a plain border and 2 a picture border. Any other value
            // changes nothing and saves nothing.
            switch (borderTypeSelected.Mvalue)
            {
                //无
                case 0:
                    IsHasBorder = false;
                    IsHasBorderColor = false;
                    pre?.SetWidgetBorderType(0, string.Empty);
                    // Turning off the border clears width, style and background, but leaves the
                    // foreground colour and effects as they were.
                    ContainerSelected.Border.Width = 0;
                    ContainerSelected.Border.Style = 0;
                    ContainerSelected.Border.BackgroundColor = "#00000000";
                    SaveData();
                    break;
                case 1:
                    IsHasBorder = true;
                    IsHasBorderColor = true;
                    // The first style is selected before InitBorderStyles runs, so the defaults
                    // set there override the width and colours that SetBorderStyle copied in.
                    BorderStylesSelected = BorderStyles?.FirstOrDefault();
                    InitBorderStyles(pre);
                    SaveData();
                    break;
                case 2:
                    IsHasBorder = true;
                    IsHasBorderColor = false;
                    PatternStylesSelected = PatternStyles?.FirstOrDefault();
                    if (PatternStylesSelected != null)
                    {
                        ContainerSelected.Border.BorderSource = PatternStylesSelected.ImagePath;
                        //保存源文件
                        ContainerSelected.Border.OriginalBorderSource = PatternStylesSelected.ImagePath;
                    }
                    InitPatternBorder(pre);
                    SaveData();
                    break;
            }
        }


        /// <summary>
        /// 一级类型选中，初始化二级类型
        /// </summary>
        private void InitBorderStyles(ContainerPreview containerPreview)
        {
            if (containerPreview != null)
            {
                // Plain border defaults: width 1, red and green colours, speed 2, clockwise. The
                // backing fields are set directly so the property setters do not save or push to
                // the preview again; change notifications are raised by hand.
                ContainerSelected.Border.Width = 1;
                ContainerSelected.Border.BackgroundColor = "#FF0000";
                ContainerSelected.Border.ForegroundColor = "#00FF00";
                ContainerSelected.Border.Effects.Speed = 2;
                ContainerSelected.Border.Effects.MoveType = MoveType.CLOCK_WISE;
                containerPreview?.SetWidgetBorderWidth(1);
                containerPreview?.SetWidgetBorderBackColor("#FF0000");
                containerPreview?.SetWidgetBorderGraColor("#00FF00");
                containerPreview?.SetWidgetBorderScrollSpeed(2);
                containerPreview?.SetWidgetBorderDirection(0);
                _borderWidth = 1;
                _firstBColor = "#FF0000";
                _secondBColor = "#00FF00";
                _borderScrollSpeed = 2;

                RaisePropertyChanged(nameof(BorderWidth));
                RaisePropertyChanged(nameof(FirstBColor));
                RaisePropertyChanged(nameof(SecondBColor));
                RaisePropertyChanged(nameof(BorderScrollSpeed));
                RefreshMoveType();
            }
        }

        /// <summary>
        /// 自定义图片边框
        /// </summary>
        private void InitPatternBorder(ContainerPreview containerPreview)
        {
            if (containerPreview != null)
            {
                ContainerSelected.Border.Effects.Speed = 2;
                ContainerSelected.Border.Effects.MoveType = MoveType.CLOCK_WISE;
                containerPreview?.SetWidgetBorderScrollSpeed(2);
                containerPreview?.SetWidgetBorderDirection(0);
                // Assigned through the property, unlike InitBorderStyles, so any setter side
                // effects run here.
                BorderScrollSpeed = 2;
                RaisePropertyChanged(nameof(SecondBColor));
                RefreshMoveType();
            }
        }

        /// <summary>
        /// 播放容器选中边框属性更新
        /// </summary>
        private void RefreshBorder()
        {
            if (ContainerSelected != null)
            {
                //无边框
                if (ContainerSelected.Border.Style == 0)
                {
                    // Backing fields are assigned here without the setters, so loading a container
                    // does not write back to the model, update the preview or save.
                    _borderTypeSelected = BorderTypes.FirstOrDefault(x => x.Mvalue == 0);
                    IsHasBorder = false;
                    IsHasBorderColor = false;
                }
                //普通边框
                else if (ContainerSelected.Border.Style > 0 && ContainerSelected.Border.Style <= 5)
                {
                    _borderTypeSelected = BorderTypes.FirstOrDefault(x => x.Mvalue == 1);
                    _borderStylesSelected = BorderStyles.FirstOrDefault(x => x.Mvalue == ContainerSelected.Border.Style);
                    RaisePropertyChanged(nameof(BorderStylesSelected));

                    IsHasBorder = true;
                    IsHasBorderColor = true;

                    // A null Effects converts to a speed of 0.
                    _borderScrollSpeed = Convert.ToDouble(ContainerSelected.Border.Effects?.Speed);
                    RaisePropertyChanged(nameof(BorderScrollSpeed));
                    _borderWidth = Convert.ToDouble(ContainerSelected.Border.Width);
                    RaisePropertyChanged(nameof(BorderWidth));
                    _firstBColor = ContainerSelected.Border.BackgroundColor;
                    _secondBColor = ContainerSelected.Border.ForegroundColor;
                    RaisePropertyChanged(nameof(FirstBColor));
                    RaisePropertyChanged(nameof(SecondBColor));

                    _borderWidth = Convert.ToDouble(ContainerSelected.Border.Width);
                    RaisePropertyChanged(nameof(BorderWidth));
                    RefreshMoveType();
                }
                // 自定义图片 边框 
                else if (ContainerSelected.Border.Style > 5)
                {
                    _borderTypeSelected = BorderTypes.FirstOrDefault(x => x.Mvalue == 2);
                    _patternStylesSelected = PatternStyles.FirstOrDefault(x => x.Mvalue == ContainerSelected.Border.Style);
                    RaisePropertyChanged(nameof(PatternStylesSelected));
                    IsHasBorder = true;
                    IsHasBorderColor = false;
                    _borderScrollSpeed = Convert.ToDouble(ContainerSelected.Border.Effects?.Speed);
                    RaisePropertyChanged(nameof(BorderScrollSpeed));
                    RefreshMoveType();
                }
                RaisePropertyChanged(nameof(BorderTypeSelected));
            }
        }

        /// <summary>
        /// 刷新 画面循环方向
        /// </summary>
        private void RefreshMoveType()
        {
            if (ContainerSelected != null)
            {
                // Any move type other than clockwise, including null effects, is shown as
                // anticlockwise.
                if (ContainerSelected.Border.Effects?.MoveType == MoveType.CLOCK_WISE)
                {
                    _isClockWise = true;
                    _isAntiClockWise = false;
                    RaisePropertyChanged(nameof(IsClockWise));
                    RaisePropertyChanged(nameof(IsAntiClockWise));
                }
                else
                {
                    _isClockWise = false;
                    _isAntiClockWise = true;
                    RaisePropertyChanged(nameof(IsClockWise));
                    RaisePropertyChanged(nameof(IsAntiClockWise));
                }
            }
        }

        public Func<string, Task<WidgetMediaStore>> ImportFileAction { get; set; }

        public async Task OnAiEditAction(IntPtr? idPtr, string id)
        {
            // Each call creates a new assistant window. The field keeps the latest one, and it is
            // cleared on close.
            var window = new AiAgentWindow { Owner = Application.Current?.MainWindow, Height = 732,  MaxHeight = 800};
            window.SetData(PlayListModel ,id);
            window.Closed += OnAiAgentWindowClosed;
            aiAgentWindow = window;
            //去掉ai扩写功能
            window.ShowAIGdown = false;
            window.AddToCanvasCallback = OnAiAddToCanvasCallback;
            window.Show();
        }

        private void OnAiAgentWindowClosed(object sender, EventArgs e)
        {
            if (sender is AiAgentWindow window)
            {
                // The handler is detached on close so the closed window holds no reference back to
                // this view model.
                window.Closed -= OnAiAgentWindowClosed;
            }

            aiAgentWindow = null;
        }

        private async Task OnAiAddToCanvasCallback(string mediaType, string mediaurl, WidgetContainerData container, WidgetData widgetItem, bool isAiGenerated)
        {
            // Without an import action nothing can be turned into a media record, so the callback
            // does nothing.
            if (ImportFileAction == null) return;
            var path = await DownloadMedia(mediaType, mediaurl);
            if (string.IsNullOrEmpty(path))
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddFail"), ResultType.Failed);
                return;
            }

            var res=await ImportFileAction.Invoke(path);
            // A null import result is treated as already handled, with no failure message shown.
            if (res == null) return;
            // The AI-generated flag is written back to the stored media record before the widget
            // is touched, so the record carries the flag whether the media is added or swapped.
            if (isAiGenerated)
            {
                res.IsAiGenerated = true;
                MediaStoreManager.GetInstance().UpdateMediaStore(res);
                NLogHelper.LogDebug(LogModuleType.Render, $"【AI水印】AI编辑添加到画布 type={mediaType} aiGenerated=true");
            }

            if (widgetItem != null)
            {
                widgetItem.AiGenerated = isAiGenerated;
            }

            // The item is added as new media whenever there is nothing to replace, or the user has
            // since selected a different container than the one the assistant was opened for, so
            // the wrong container is never edited.
            if (widgetItem == null || ContainerSelected != container || ContainerSelected == null)
            {
                OnAddMediaToScreenAction(null, new MessageEventArgs("AddMediaToScreenMessage", res, null));
                return;
            }

            if ("image".Equals(mediaType, StringComparison.OrdinalIgnoreCase))
            {
                // DataSource is the content hash plus the original extension. An empty stored hash
                // is computed from the file. For example, hash "ab12…" and "x.png" give
                // "ab12….png".
                var md5 = string.IsNullOrEmpty(res.Md5) ? FileManager.GetMD5WithFilePath(res.FilePath) : res.Md5;
                var ext = Path.GetExtension(res.FilePath);
                widgetItem.OriginalDataSource = res.FilePath;
                widgetItem.DataSource = md5 + ext;
                widgetItem.Name = res.FileName;
                widgetItem.ShowPic = res.ThumbnailPath;

                WidgetPreviewBase previewWidget = null;
                previewWidget = PreviewManager.Instance.GetWidgetPreview(widgetItem.Uuid.ToString());
                NLogHelper.LogDebug(LogModuleType.Render, $"【AI水印】AI替换画布素材 uuid={widgetItem.Uuid} aiGenerated={widgetItem.AiGenerated} previewType={previewWidget?.GetType().Name}");
                // Image replacement updates the existing preview in place. The preview type
                // decides which source goes in: a thumbnail for video and gif previews, and a
                // resolved picture source for picture previews.
                if (previewWidget is VideoThumbWidgetPreview videoThumb)
                {
                    videoThumb.SetWidgetSource(res.ThumbnailPath, widgetItem.AiGenerated);
                }
                else if (previewWidget is GifWidgetPreview gifThumb)
                {
                    gifThumb.SetWidgetSource(res.ThumbnailPath, widgetItem.AiGenerated);
                }
                else if (previewWidget is PictureWidgetPreview picture)
                {
                    picture.SetWidgetSource(
                        MediaPreviewSourceHelper.ResolvePicturePreviewSource(res.FilePath, res.ThumbnailPath),
                        widgetItem.AiGenerated);
                }
            }
            else
            {
                var md5 = string.IsNullOrEmpty(res.Md5) ? FileManager.GetMD5WithFilePath(res.FilePath) : res.Md5;
                var ext = Path.GetExtension(res.FilePath);
                widgetItem.OriginalDataSource = res.FilePath;
                widgetItem.DataSource = md5 + ext;
                widgetItem.Name = res.FileName;
                widgetItem.ShowPic = res.ThumbnailPath;
                // A non-image item is forced to video type, and its preview is disposed and
                // rebuilt, because the old preview may be of a different kind.
                widgetItem.RealType = "video";
                widgetItem.Type = WidgetType.VIDEO.ToString();
                var previousWidget = PreviewManager.Instance.GetWidgetPreview(widgetItem.Uuid.ToString());
                // If no preview exists to replace, the widget data has already been changed but no
                // new preview is built.
                if (previousWidget == null || container == null)
                {
                    NLogHelper.LogInfo(LogModuleType.RenderContainer, $"OnAiAddToCanvasCallback replace previewWidget or containerSelected is null {previousWidget} {container}");
                    return;
                }

                PreviewManager.Instance.DisposeWidgetPreview(widgetItem.Uuid.ToString());
                AddWidgetPreview(container.WinId, widgetItem, true, true);
            }
        }

        private async Task<string> DownloadMedia(string type, string sourceUrl)
        {
            var isImage = "image".Equals(type, StringComparison.OrdinalIgnoreCase);
            if (isImage)
            {
                // Lookup order for images: an existing finalised AI image, then a finished file in
                // the stable cache that only needs finalising, then a fresh download. Video only
                // checks its download path before downloading.
                var existingPath = DownloadHelper.TryGetExistingAiImagePath(sourceUrl);
                if (!string.IsNullOrEmpty(existingPath) && FileHelper.IsExistFile(existingPath))
                {
                    return existingPath;
                }
            }
            else
            {
                var videoPath = DownloadHelper.GetAiMediaDownloadPath(type, sourceUrl);
                if (FileHelper.IsExistFile(videoPath))
                {
                    return videoPath;
                }
            }

            string cachePath = isImage ? DownloadHelper.GetStableCacheDownloadPath(sourceUrl) : DownloadHelper.GetAiMediaDownloadPath(type, sourceUrl);
            // A cached image that fails to finalise is not fatal. The exception is swallowed and a
            // fresh download is tried instead.
            if (isImage && FileHelper.IsExistFile(cachePath))
            {
                try
                {
                    // Finalisation runs on a worker thread so file work does not block the UI
                    // while awaiting.
                    var finalized = await Task.Run(() => DownloadHelper.FinalizeAiImageDownload(sourceUrl, cachePath));
                    if (FileHelper.IsExistFile(finalized))
                    {
                        return finalized;
                    }
                }
                catch
                {
                }
            }

            // The download API is callback based, so a TaskCompletionSource turns it into an
            // awaitable result for this async method.
            var taskCompletionSource = new TaskCompletionSource<string>();

            // Only one progress window is kept. A second download started while one is open reuses
            // it, and the first completion closes it for both.
            if (_tipsMessageWindow == null)
            {
                _tipsMessageWindow = TipsMessageWindow.Show(Application.Current.MainWindow);
            }

            var downloadStatusText = ResourceDictionaryManager.GetResource("TaskCenter_DownloadRunning");
            _tipsMessageWindow.UpdateProgress(0, downloadStatusText);

            // 使用HttpsProtocol实例下载文件
            HttpsProtocol.Instance.DownloadAsync<string>(res =>
            {
                // Every path through this callback must complete the TaskCompletionSource exactly
                // once, or the awaiting caller never resumes. A failed download yields an empty
                // string, and the caller reads that as a failed add.
                if (res.IsSuccess)
                {
                    // 成功获取到文件路径，完成TaskCompletionSource
                    var downloadedPath = res.Data ?? cachePath;
                    if (isImage)
                    {
                        // If image finalisation throws or produces no file, the raw downloaded
                        // path is still returned, so the media can be added even when that step
                        // fails.
                        try
                        {
                            if (FileHelper.IsExistFile(downloadedPath))
                            {
                                var finalized = DownloadHelper.FinalizeAiImageDownload(sourceUrl, downloadedPath);
                                taskCompletionSource.SetResult(FileHelper.IsExistFile(finalized) ? finalized : downloadedPath);
                            }
                            else
                            {
                                taskCompletionSource.SetResult(downloadedPath);
                            }
                        }
                        catch
                        {
                            taskCompletionSource.SetResult(downloadedPath);
                        }
                    }
                    else
                    {
                        taskCompletionSource.SetResult(downloadedPath);
                    }

                }
                else
                {
                    // 下载失败，完成TaskCompletionSource并返回错误
                    taskCompletionSource.SetResult("");
                }
                // 关闭进度显示窗口
                _tipsMessageWindow?.Close();
                _tipsMessageWindow = null;
            }, sourceUrl, null, cachePath, "", (progress, total) =>
            {
                // The progress callback may run off the UI thread, so the window update is
                // marshalled to the UI dispatcher.
                TaskAsyncHelper.ToUiDispatcher(() =>
                {
                    // 确保progress和total在0-100范围内
                    int safeProgress = total > 0 ? (int)Math.Min(100.0, Math.Max(0.0, (progress * 100.0) / (total))) : 0;
                    _tipsMessageWindow?.UpdateProgress(safeProgress, downloadStatusText);
                });
            });

            // 等待TaskCompletionSource.Task完成
            return await taskCompletionSource.Task;
        }

        /// <summary>
        /// 记录素材编辑埋点
        /// </summary>
        private void TrackMediaEdit(MediaTypeManagerOperationType operationType, string pageName = "", string value = "")
        {
            ProgramEditTrackingHelper.Track(operationType, PlayListModel?.Name ?? string.Empty, pageName, value);
        }

        #endregion

        #region UI交互

        public class CountdownResult
        {
            public int Number { get; set; }
            public string BeforeNumber { get; set; }
            public string AfterNumber { get; set; }
        }

        /// <summary>
        /// 发布成功上报：按页统计页面时长与重复次数。
        /// </summary>
        private static void TrackPublishMediaType(PlayListData playListData)
        {
            // A null playlist or an empty page list sends no report at all.
            if (playListData?.SceneItems == null || playListData.SceneItems.Count == 0)
            {
                return;
            }

            var items = new List<PublishPageMediaTrackItem>();
            var pageIndex = 0;
            foreach (var scene in playListData.SceneItems)
            {
                pageIndex++;
                // Pages are numbered from 1 in SceneItems order, so an unnamed third page is
                // reported as "页面3".
                string pageName = string.IsNullOrWhiteSpace(scene.Page?.Name) ? $"页面{pageIndex}" : scene.Page.Name;
                // A null Duration is reported as 0. For example, Duration 15 with RepeatCount 2
                // serializes to {"duration":15,"repeatCount":2}.
                var sceneValue = new { duration = scene.Duration ?? 0, repeatCount = scene.RepeatCount };
                string valueJson = Newtonsoft.Json.JsonConvert.SerializeObject(sceneValue);
                items.Add(new PublishPageMediaTrackItem
                {
                    PageName = pageName,
                    Value = valueJson
                });
            }

            // A null playlist name is sent as an empty string.
            PublishMediaTypeTrackingHelper.TrackOnPublish(
                playListData.Name ?? string.Empty,
                items);
        }

        #endregion
        #region 错误核查相关

        //判断错误信息是否属于当前选中的组件容器
        private bool IsErrorOfSelectedContainer(SingleErrorData y) =>
            y.WidgetContainerUuid == ContainerSelected?.Uuid;
        //根据场景ListItem,查找SceneBoardMap中的元素
        private bool IsSelectedScene(SceneData r) => r.Page.Name.Equals(_selectedSceneListItem.Page.Name);

        #endregion

        #region AI生图

        /// <summary>
        /// AI生图按钮点击事件（打开对应的Window并传入当前的配置信息，参数的数值基于播放模型数据修改）
        /// </summary>
        private async Task OnAiEditAction(string id)
        {
            var programName = PlayListModel?.Name ?? string.Empty;

            #region report AI绘图

            // This only catches exceptions thrown synchronously by the call. The returned task is
            // not awaited, so a later failure inside it is not logged here.
            try
            {
                // The report is sent before the login and permission checks, so it goes out even
                // when the window is never opened. An empty id selects the API service type, and
                // any other id selects the tracking-point type.
                TrackingPointManager.Instance.TrackAiCreationAsync(
                    string.IsNullOrWhiteSpace(id)
                        ? CloudLoginServiceType.AiCreation
                        : CloudLoginServiceType.AiEditing,
                    () => AiCreationTrackingHelper.TryCreateProperties(programName, null, true));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.LogCloudAiAssistant, "report TrackAiCreationAsync error ", ex);
            }

            #endregion

            // AI绘图功能需要云账号和权限检查
            if (!CommonAppConfig.IsCloudUserLogined)
            {
                // Logging out before showing the login window clears any partly logged-in state.
                // The window is shown without awaiting, and the action stops here.
                CloudLoginManager.Instance?.Logout();
                CloudLoginManager.Instance?.ShowLoginWindowAsync();
                return;
            }

            // 检查生成图像的用户权限 
            if (!(CommonAppConfig.CloudUserInfo?.HaveAigcGenerateImage ?? false))
            {
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Cloud_user_not_permission") as string,
                    ResultType.WARNING);
                return;
            }

            // The id may match either the widget's Uuid text or the ANSI string at widgetId. With
            // a null or empty id, or no selected container, widgetItem stays null and the window
            // opens with no reference source.
            var widgetItem = ContainerSelected?.Contents.Widgets
                .FirstOrDefault(x => x.Uuid.ToString() == id || Marshal.PtrToStringAnsi(x.widgetId) == id);

            // 默认尺寸为节目尺寸
            double w = PlayListModel?.Width ?? 1920;
            // The fallback height is 1920, the same as the width, and applies only when
            // PlayListModel is null.
            double h = PlayListModel?.Height ?? 1920;

            // 如果有选中的组件容器且存在布局信息
            if (ContainerSelected?.Layout != null && widgetItem != null)
            {
                w = ContainerSelected.Layout.widthNum;
                h = ContainerSelected.Layout.heightNum;
            }

            // Act captures ContainerSelected as a variable, not its current value. If the
            // selection changes before the window calls back, the callback receives the newer
            // container.
            void Act(string type, string path, bool isAiGenerated) =>
                OnAiAddToCanvasCallback(type, path, ContainerSelected, widgetItem, isAiGenerated);

            // 如果已存在窗体，则重用
            if (aiAgentWindow != null)
            {
                // An existing window is reused. It is given the new size, reference source and
                // callback instead of being rebuilt, so the Closed handler is not attached again.
                await aiAgentWindow.ApplyReferenceContextAsync(
                    (int)w, (int)h, widgetItem?.OriginalDataSource, Act, programName);
                aiAgentWindow.ShowForReuse();
                return;
            }

            aiAgentWindow = new AiAgentWindow(
                (int)w, (int)h, widgetItem?.OriginalDataSource, Act, programName);

            // Removing the handler before adding it keeps OnAiAgentWindowClosed attached only
            // once, even if this instance was already wired.
            aiAgentWindow.Closed -= OnAiAgentWindowClosed;
            aiAgentWindow.Closed += OnAiAgentWindowClosed;
            aiAgentWindow.Show();
        }

        #endregion

        /// <summary>
        /// 播放器埋点：节目管理类操作（发布、保存、升级、转换、同步等）。
        /// </summary>
        private void TrackProgramManagement(
            ProgramManagementOperationType operationType,
            string programName,
            bool success,
            string reason = "",
            string terminalType = "")
        {
            // The event is queued, so this call never blocks the caller and never reports
            // tracking failures back to it. The size type is always sent as "自定义".
            TrackingPointManager.Instance.TryTrackProgramManagement(operationType, () =>
                TrackingPointBuilder.BuildProgramManagementProperties(
                    operationType,
                    terminalType,
                    DeviceModel?.Sn ?? "",
                    programName,
                    success,
                    reason,
                    DeviceModel?.ModelId.ToString() ?? "",
                    solutionSizeType: "自定义"
                ));
        }

        #region 方法

        /// <summary>
        /// 初始化页面设置面板回调
        /// </summary>
        private void InitializePageSettingCallbacks(WidContainerSettingControlViewModel vm)
        {
            vm.GetPlayListModelAction = () => PlayListModel;
            vm.GetDeviceModelAction = () => DeviceModel;
            vm.OnPageSelected = pageInfo =>
            {
                if (pageInfo != null && PlayListModel != null)
                {
                    var scene = PlayListModel.SceneItems.FirstOrDefault(s => s.Uuid == pageInfo.Uuid);
                    if (scene != null)
                    {
                        _selectedSceneListItem = scene;
                        RaisePropertyChanged("SelectedSceneListItem");
                        // LoadParams expects the page's index in SceneItems rather than its Uuid.
                        // The index is looked up after the scene is found, so it is never -1 here.
                        var index = PlayListModel.SceneItems.IndexOf(scene);
                        LoadParams(PlayListModel, index, _sceneDataChanged, _sceneDataQtChanged);

                        // 追踪页面选择操作
                        TrackMediaEdit(MediaTypeManagerOperationType.SwitchPage, pageInfo.Name, "");
                    }
                }
            };
            vm.OnPageDurationUpdated = (pageUuid, pageIndex) =>
            {
                if (PlayListModel != null)
                {
                    var updatedScene = PlayListModel.SceneItems.FirstOrDefault(s => s.Uuid == pageUuid);
                    if (updatedScene != null)
                    {
                        _selectedSceneListItem = updatedScene;
                        RaisePropertyChanged("SelectedSceneListItem");
                        // This uses the pageIndex supplied by the panel, not the index of the
                        // matching scene in SceneItems. The two must stay in step.
                        LoadParams(PlayListModel, pageIndex, _sceneDataChanged, _sceneDataQtChanged);

                        // 追踪页面时长调整操作
                        var pageData = PlayListModel.SceneItems.FirstOrDefault(s => s.Uuid == pageUuid);
                        // The value reported for the duration adjustment is RepeatCount, not
                        // Duration.
                        var durationStr = pageData != null ? pageData.RepeatCount.ToString() : string.Empty;
                        TrackMediaEdit(MediaTypeManagerOperationType.AdjustPageDuration,
                            pageData?.Page?.Name ?? string.Empty, durationStr);
                    }
                }
            };
            vm.OnPageApplyToAll = pageUuid =>
            {
                if (PlayListModel != null)
                {
                    // This check must run before PlayListModel is replaced by the reloaded data,
                    // which may hold new scene objects.
                    var isCurrentPage = SelectedSceneListItem?.Uuid == pageUuid;

                    // The data is reloaded from the service so that the durations written for
                    // every page are the ones the panel shows and saves. If the reload returns
                    // null, nothing changes and nothing is tracked.
                    var playListDataTemp = PlayListService.Instance.GetPlayListDataByUuid(PlayListModel.Uuid);
                    if (playListDataTemp != null)
                    {
                        PlayListModel = playListDataTemp;
                        vm.UpdatePages(playListDataTemp);

                        //是当前页面
                        if (isCurrentPage)
                        {
                            var firstPage = vm.CurrentPages?.FirstOrDefault();
                            if (firstPage != null)
                            {
                                // When the page applied to all was the current one, the selection
                                // moves to the first page and its parameters are reloaded.
                                // Otherwise the previous selection is restored after UpdatePages.
                                vm.SetSelectedPage(firstPage.Uuid);
                                var firstScene = PlayListModel.SceneItems.FirstOrDefault(s => s.Uuid == firstPage.Uuid);
                                if (firstScene != null)
                                {
                                    //如果是应用到全部，则选中第一个
                                    var firstSceneIndex = PlayListModel.SceneItems.IndexOf(firstScene);
                                    LoadParams(PlayListModel, firstSceneIndex, _sceneDataChanged, _sceneDataQtChanged);
                                }
                            }
                        }
                        else if (SelectedSceneListItem != null)
                        {
                            vm.SetSelectedPage(SelectedSceneListItem.Uuid);
                        }
                        // The save comes after the model swap and reselection, so the reloaded
                        // data is what gets persisted.
                        SaveData(false, false);

                        // 追踪应用时长到全部页面操作
                        TrackMediaEdit(MediaTypeManagerOperationType.ApplyDurationToAll, "", "");
                    }
                }
            };
            vm.OnPageRenamed = pageUuid =>
            {
                if (PlayListModel != null)
                {
                    var playListDataTemp = PlayListService.Instance.GetPlayListDataByUuid(PlayListModel.Uuid);
                    if (playListDataTemp != null)
                    {
                        PlayListModel = playListDataTemp;
                        vm.UpdatePages(playListDataTemp);
                        // The renamed page is looked up again after UpdatePages, because the page
                        // list has been rebuilt from the reloaded data.
                        var page = vm.CurrentPages?.FirstOrDefault(p => p.Uuid == pageUuid);
                        if (page != null)
                        {
                            vm.SelectedPage = page;
                        }
                        SaveData(false, false);

                        // 追踪页面重命名操作
                        var renamedPage = vm.CurrentPages?.FirstOrDefault(p => p.Uuid == pageUuid);
                        TrackMediaEdit(MediaTypeManagerOperationType.RenamePage,
                            renamedPage?.Name ?? string.Empty, "");
                    }
                }
            };

            vm.UpdateDeviceRelatedProgramsAction = (sn, uuid) =>
            {
                if (DeviceModel != null)
                {
                    // This is skipped when no device is loaded, even though sn is passed in by the
                    // panel.
                    PlayListService.Instance.UpdateDeviceRelatedProgram(sn, uuid, 0);
                }
            };
            vm.OnSaveRequested = () =>
            {
                SaveData(false, false);
            };
            vm.OnPlayListModelUpdatedAction = updatedData =>
            {
                // This replaces the model without reloading parameters or saving.
                PlayListModel = updatedData;
            };
        }

        #endregion
    }
}
