/*
 * Shows and edits the power-on/power-off timing rules for one power type, taken from
 * PowerType.PowerName, using either the device's current rules or locally saved templates.
 * GetPowerPolicyInfo asks PowerService for every label's policy. LoadFilterData then puts the
 * in-use rules of the matching label into CurrentPowerTimingPolicyList, which the grid shows. Row
 * edits go back to the backing label or template through UpdateCurrentList. Edit and
 * RepeatWayChanged copy the selected row to and from the repeat editor, with isUpdataing guarding
 * against echo. Confirm rejects duplicate begin times, writes the templates to a JSON file, merges
 * the rows into the label set and sends it to the device.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Core.Device.Control.Power.Model;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.DataConvert;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Config;
using System.Windows;
using Microsoft.Practices.Composite;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    public class PowerTimeSetVM : ViewModelBase
    {
        /// <summary>
        /// Upper bound used only by CheckTemplateAddBtnStatus: with 9 templates the add button
        /// stays enabled, and adding the 10th disables it. A file that loads with more than 10
        /// templates just leaves it disabled.
        /// </summary>
        private const int MaxTemplateCount = 10;
        /// <summary>
        /// Optional owning window. SetPowerPolicyInfo closes it only after a successful set; when
        /// null, the caller keeps control of the window.
        /// </summary>
        private readonly Window _dialog;
        /// <summary>
        /// True only while Edit pushes the selected row into the repeat editor. Any
        /// RepeatWayChanged call that arrives during that push returns at once, so the half-copied
        /// editor state is never written back into the row.
        /// </summary>
        private bool isUpdataing;
        /// <summary>
        /// True only inside the loop of OnIsCheckedAllCommand. OnCheckUpCommand skips its header
        /// recount while it is set, so the header is not recomputed once per row while every row is
        /// being changed.
        /// </summary>
        private bool isAllCheck;
        private bool _isCheckedAll;
        private bool _isEdit;
        private BrightTimeSetAddView _repeatUCView;
        private BrightTimeSetAddVM _repeatUCViewMode;
        private ObservableCollection<PowerLabelPolicyModel> _allPowerLabelPolicyList = new ObservableCollection<PowerLabelPolicyModel>();
        private ObservableCollection<PowerTimingPolicyModel> _currentPowerTimingPolicyList = new ObservableCollection<PowerTimingPolicyModel>();
        private PowerTimingPolicyModel _powerTimingPolicy = new PowerTimingPolicyModel();
        private bool _isCurrentExcuteSelected = true;
        private List<string> _commandTypeList = new List<string>();
        /// <summary>
        /// Reset to false when SetPowerPolicyInfo starts and set to true only after the service
        /// reports success. A caller can read it after the dialog closes to learn the outcome.
        /// </summary>
        public bool IsSetSucceed;
        private string _editTip = string.Empty;

        /// <summary>
        /// The cast takes the repeat editor's DataContext as its view model. A null DataContext
        /// passes through, and the null checks below then leave the callback unwired. After that
        /// the command list is filled and the saved templates are read from disk.
        /// </summary>
        public PowerTimeSetVM(Window dialog = null)
        {
            _dialog = dialog;
            EditTip = ResourceDictionaryManager.GetResource("Control_EditOne");
            _repeatUCView = new BrightTimeSetAddView();
            RepeatUCViewMode = (BrightTimeSetAddVM)_repeatUCView.DataContext;
            if (RepeatUCViewMode != null && RepeatUCViewMode.RepeatModeInfo != null)
            {
                // The callback is attached once, to the RepeatModeInfo present at construction.
                // Every later change the editor reports reaches RepeatWayChanged through this
                // hook.
                RepeatUCViewMode.RepeatModeInfo.CallbackAction = RepeatUCViewMode_CallbackAction;
            }
            LoadCommandTypeList();
            LoadLocalTemplateList();
        }

        public ObservableCollection<PowerLabelPolicyModel> AllPowerLabelPolicyList
        {
            get => _allPowerLabelPolicyList;
            set => SetProperty(ref _allPowerLabelPolicyList, value);
        }

        public ObservableCollection<PowerTimingPolicyModel> CurrentPowerTimingPolicyList
        {
            get => _currentPowerTimingPolicyList;
            set => SetProperty(ref _currentPowerTimingPolicyList, value);
        }

        /// <summary>
        /// The row currently being edited. Setting it also drives IsEdit: true for any row, false
        /// for null.
        /// </summary>
        public PowerTimingPolicyModel PowerTimingPolicy
        {
            get => _powerTimingPolicy;
            set
            {
                SetProperty(ref _powerTimingPolicy, value);
                IsEdit = value != null;
            }
        }

        public bool IsCurrentExcuteSelected
        {
            get => _isCurrentExcuteSelected;
            set => SetProperty(ref _isCurrentExcuteSelected, value);
        }

        public List<string> CommandTypeList
        {
            get => _commandTypeList;
            set => SetProperty(ref _commandTypeList, value);
        }

        public bool IsCheckedAll
        {
            get => _isCheckedAll;
            set => SetProperty(ref _isCheckedAll, value);
        }

        public string EditTip
        {
            get => _editTip;
            set => SetProperty(ref _editTip, value);
        }

        public bool IsEdit
        {
            get => _isEdit;
            set => SetProperty(ref _isEdit, value);
        }

        public BrightTimeSetAddVM RepeatUCViewMode
        {
            get => _repeatUCViewMode;
            set => SetProperty(ref _repeatUCViewMode, value);
        }

        public ICommand CurrentPolicyCommand
        {
            get
            {
                return new DelegateCommand<object>(OnCurrentPolicyCommand);
            }
        }


        #region ImagePowerSetting

        /// <summary>
        /// Reads the template collection from the same power-policy path that SaveTemplate writes.
        /// If nothing can be read, the result is null and TemplateList keeps its empty default. The
        /// add button state is recomputed in both cases.
        /// </summary>
        private void LoadLocalTemplateList()
        {
            var localTemplateModel = FileManager.ObjectFromFile<ObservableCollection<TemplateModel>>(CommonFolderHelper.GetPowerPolicy(""));
            if (localTemplateModel != null)
            {
                TemplateList = localTemplateModel;
            }
            CheckTemplateAddBtnStatus();
        }

        private ObservableCollection<PowerButtonModel> _powerTypeList = new ObservableCollection<PowerButtonModel>();

        public ObservableCollection<PowerButtonModel> PowerTypeList
        {
            get => _powerTypeList;
            set => SetProperty(ref _powerTypeList, value);
        }

        /// <summary>
        /// Image/主电
        /// </summary>
        private PowerButtonModel _powerType = new PowerButtonModel();
        /// <summary>
        /// Null assignments are ignored, so reads of PowerName and DeviceType elsewhere never see a
        /// null set through here. PowerName selects which label policy is shown and saved. It must
        /// be set before LoadFilterData or GetPowerPolicyInfo runs; otherwise the filter compares
        /// against the default PowerButtonModel.
        /// </summary>
        public PowerButtonModel PowerType
        {
            get => _powerType;
            set
            {
                if (value == null)
                {
                    return;
                }
                SetProperty(ref _powerType, value);
            }
        }

        /// <summary>
        /// When true, CombinePowerLabelPolicy also sets Enable on the matching label before
        /// sending.
        /// </summary>
        public bool CheckMode { get; set; } = false;

        private ObservableCollection<TemplateModel> _templateList = new ObservableCollection<TemplateModel>();

        public ObservableCollection<TemplateModel> TemplateList
        {
            get => _templateList;
            set => SetProperty(ref _templateList, value);
        }

        /// <summary>
        /// The template opened by OnClickTemplateCommand. UpdateItemToCurrentTemplateList writes
        /// row edits into it while IsCurrentExcuteSelected is false.
        /// </summary>
        private TemplateModel _templateModel = new TemplateModel();
        public TemplateModel TemplateModel
        {
            get => _templateModel;
            set => SetProperty(ref _templateModel, value);
        }


        private bool _isTemplateAddBtnEanbled;

        public bool IsTemplateAddBtnEanbled
        {
            get => _isTemplateAddBtnEanbled;
            set => SetProperty(ref _isTemplateAddBtnEanbled, value);
        }


        /// <summary>
        /// Like the other command properties, each get builds a new DelegateCommand with no
        /// CanExecute. Every handler takes an object and checks its type itself.
        /// </summary>
        public ICommand ClickTemplateCommand
        {
            get
            {
                return new DelegateCommand<object>(OnClickTemplateCommand);
            }
        }
        public ICommand AddTemplateCommand
        {
            get
            {
                return new DelegateCommand<object>(OnAddTemplateCommand);
            }
        }

        public ICommand EditTemplateCommand
        {
            get
            {
                return new DelegateCommand<object>(OnEditTemplateCommand);
            }
        }

        public ICommand DeleteTemplateCommand
        {
            get
            {
                return new DelegateCommand<object>(OnDeleteTemplateCommand);
            }
        }

        public ICommand AddItemCommand
        {
            get
            {
                return new DelegateCommand<object>(OnAddItemCommand);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new DelegateCommand<object>(OnDeleteCommand);
            }
        }

        public ICommand SelectionChangedCommand
        {
            get
            {
                return new DelegateCommand<object>(OnSelectionChangedCommand);
            }
        }

        public ICommand IsCheckedAllCommand
        {
            get
            {
                return new DelegateCommand<object>(OnIsCheckedAllCommand);
            }
        }

        public ICommand CheckUpCommand
        {
            get
            {
                return new DelegateCommand<object>(OnCheckUpCommand);
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                return new DelegateCommand<object>(OnConfirmCommand);
            }
        }
        /// <summary>
        /// 按需求变更，初始化上电策略只显示主电
        /// </summary>
        public void LoadCommandTypeList()
        {
            CommandTypeList.Clear();
            CommandTypeList.Add(ResourceDictionaryManager.GetResource("Control_MFN_Grid_Btn_Open"));
            CommandTypeList.Add(ResourceDictionaryManager.GetResource("Control_MFN_Grid_Btn_Close"));
        }

        /// <summary>
        /// Starts GetPowerPolicyInfo without awaiting it, so this returns before the service
        /// answers. The outcome shows up only through the list updates or the failure message.
        /// </summary>
        public void LoadData()
        {
            GetPowerPolicyInfo();
        }

        /// <summary>
        /// Clearing first matters because LoadCurrentPowerLabelPolicy only appends. When
        /// GetPowerLabelPolicyInfo calls this, the argument is AllPowerLabelPolicyList itself, so
        /// the assignment keeps the same reference. Template selection flags are not touched here.
        /// </summary>
        public void LoadFilterData(ObservableCollection<PowerLabelPolicyModel> powerLabelPolicyModel)
        {
            CurrentPowerTimingPolicyList.Clear();
            AllPowerLabelPolicyList = powerLabelPolicyModel;
            LoadCurrentPowerLabelPolicy();
            IsCurrentExcuteSelected = true;
        }

        /// <summary>
        /// Appends and never clears, so callers clear first. Only labels whose Type equals
        /// PowerType.PowerName count, and only their rules with IsUsed set. For example, a matching
        /// label with 3 rules of which 2 are used adds 2 rows. The rows are the label's own
        /// objects, so editing a row edits the label's model.
        /// </summary>
        private void LoadCurrentPowerLabelPolicy()
        {
            //暂时只显示主电的围
            foreach (var item in AllPowerLabelPolicyList)
            {
                if (item.Type == PowerType.PowerName)
                {
                    foreach (var temp in item.PowerTimingPolicyList)
                    {
                        if (temp.IsUsed)
                        {
                            CurrentPowerTimingPolicyList.Add(temp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 图像对应的上电电源获取接口
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetPowerPolicyInfo()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            AllPowerLabelPolicyList.Clear();
            //支持哪个图像获取其对应的电源策略
            if (!await GetPowerLabelPolicyInfo())
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_GetInfoFail"), ResultType.Fail);
                tcs.SetResult(false);
                return tcs.Task.Result;
            }
            tcs.SetResult(true);
            return tcs.Task.Result;
        }

        /// <summary>
        /// 模式部分只显示主电
        /// </summary>
        /// <returns></returns>
        private Task<bool> GetPowerLabelPolicyInfo()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            PowerService.Instance.GetPowerLabelConfigPolicy((result) =>
            {
                if (result != null)
                {
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            var data = result.Data as PowerLabelConfigPolicy;
                            if (data != null)
                            {
                                // The converted labels are appended to the list GetPowerPolicyInfo
                                // just cleared, and then filtered into the grid rows.
                                AllPowerLabelPolicyList.AddRange(PowerConvert.AnalysPowerLabelConfig(data.LabelConfigs));
                                LoadFilterData(AllPowerLabelPolicyList);
                            }
                        }
                        tcs.SetResult(true);
                    }
                    else
                    {
                        tcs.SetResult(false);
                    }
                }
                else
                {
                    tcs.SetResult(false);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Entry point for the repeat editor. It forwards every change the editor reports.
        /// </summary>
        private void RepeatUCViewMode_CallbackAction(RepeatMode mode)
        {
            RepeatWayChanged(mode);
        }

        /// <summary>
        /// 传递重复方式的值，刷新界面时选中对应的值
        /// </summary>
        /// <param name="info"></param>
        private void RepeatWayChanged(RepeatMode info)
        {
            if (isUpdataing)
            {
                return;
            }
            if (PowerTimingPolicy != null)
            {
                PowerTimingPolicy.WeekSelect.IsCheckedMon = info.Week1;
                PowerTimingPolicy.WeekSelect.IsCheckedTue = info.Week2;
                PowerTimingPolicy.WeekSelect.IsCheckedWed = info.Week3;
                PowerTimingPolicy.WeekSelect.IsCheckedThu = info.Week4;
                PowerTimingPolicy.WeekSelect.IsCheckedFri = info.Week5;
                PowerTimingPolicy.WeekSelect.IsCheckedSat = info.Week6;
                PowerTimingPolicy.WeekSelect.IsCheckedSun = info.Week7;

                PowerTimingPolicy.MonthSelect.IsNo1Selected = info.Data1;
                PowerTimingPolicy.MonthSelect.IsNo2Selected = info.Data2;
                PowerTimingPolicy.MonthSelect.IsNo3Selected = info.Data3;
                PowerTimingPolicy.MonthSelect.IsNo4Selected = info.Data4;
                PowerTimingPolicy.MonthSelect.IsNo5Selected = info.Data5;
                PowerTimingPolicy.MonthSelect.IsNo6Selected = info.Data6;
                PowerTimingPolicy.MonthSelect.IsNo7Selected = info.Data7;
                PowerTimingPolicy.MonthSelect.IsNo8Selected = info.Data8;
                PowerTimingPolicy.MonthSelect.IsNo9Selected = info.Data9;
                PowerTimingPolicy.MonthSelect.IsNo10Selected = info.Data10;
                PowerTimingPolicy.MonthSelect.IsNo11Selected = info.Data11;
                PowerTimingPolicy.MonthSelect.IsNo12Selected = info.Data12;
                PowerTimingPolicy.MonthSelect.IsNo13Selected = info.Data13;
                PowerTimingPolicy.MonthSelect.IsNo14Selected = info.Data14;
                PowerTimingPolicy.MonthSelect.IsNo15Selected = info.Data15;
                PowerTimingPolicy.MonthSelect.IsNo16Selected = info.Data16;
                PowerTimingPolicy.MonthSelect.IsNo17Selected = info.Data17;
                PowerTimingPolicy.MonthSelect.IsNo18Selected = info.Data18;
                PowerTimingPolicy.MonthSelect.IsNo19Selected = info.Data19;
                PowerTimingPolicy.MonthSelect.IsNo20Selected = info.Data20;
                PowerTimingPolicy.MonthSelect.IsNo21Selected = info.Data21;
                PowerTimingPolicy.MonthSelect.IsNo22Selected = info.Data22;
                PowerTimingPolicy.MonthSelect.IsNo23Selected = info.Data23;
                PowerTimingPolicy.MonthSelect.IsNo24Selected = info.Data24;
                PowerTimingPolicy.MonthSelect.IsNo25Selected = info.Data25;
                PowerTimingPolicy.MonthSelect.IsNo26Selected = info.Data26;
                PowerTimingPolicy.MonthSelect.IsNo27Selected = info.Data27;
                PowerTimingPolicy.MonthSelect.IsNo28Selected = info.Data28;
                PowerTimingPolicy.MonthSelect.IsNo29Selected = info.Data29;
                PowerTimingPolicy.MonthSelect.IsNo30Selected = info.Data30;
                PowerTimingPolicy.MonthSelect.IsNo31Selected = info.Data31;

                // The editor's index is cast straight to RepeatEnum, so the editor's index order
                // must match the enum's numbering.
                PowerTimingPolicy.RepeatType = (RepeatEnum)info.RepeatTypeIndex;

                // A one-off rule uses the start date as both start and end, so EffectDate reads
                // "start～start" and the editor's end date is ignored.
                if (PowerTimingPolicy.RepeatType == RepeatEnum.NoRepeat)
                {
                    PowerTimingPolicy.StartDate = info.EffectiveStartDateTime.ToString("yyyy-MM-dd");
                    PowerTimingPolicy.EndDate = info.EffectiveStartDateTime.ToString("yyyy-MM-dd");
                    PowerTimingPolicy.EffectDate = PowerTimingPolicy.StartDate + "～" + PowerTimingPolicy.EndDate;
                }
                else
                {
                    PowerTimingPolicy.StartDate = info.EffectiveStartDateTime.ToString("yyyy-MM-dd");
                    // A null end date means open-ended. IsPermanent is set, EndDate gets a fixed
                    // date string, and the display text uses the localized forever-valid label.
                    // Edit reads IsPermanent, not EndDate, to turn this back into a null end date.
                    if (info.EffectiveEndDateTime == null)
                    {
                        PowerTimingPolicy.IsPermanent = true;
                        PowerTimingPolicy.EndDate = "4016-06-06";
                        PowerTimingPolicy.EffectDate = PowerTimingPolicy.StartDate + "～" + ResourceDictionaryManager.GetResource("Control_ForeverValid");
                    }
                    else
                    {
                        PowerTimingPolicy.IsPermanent = false;
                        PowerTimingPolicy.EndDate = info.EffectiveEndDateTime?.ToString("yyyy-MM-dd");
                        PowerTimingPolicy.EffectDate = PowerTimingPolicy.StartDate + "～" + PowerTimingPolicy.EndDate;
                    }
                }
            }
        }

        /// <summary>
        /// 当用户选择当前执行时
        /// </summary>
        /// <param name="obj"></param>
        private void OnCurrentPolicyCommand(object obj)
        {
            CurrentPowerTimingPolicyList.Clear();
            LoadCurrentPowerLabelPolicy();
            foreach (var item in TemplateList)
            {
                item.IsSelected = false;
            }
            ResetAllCheckBox();
            CheckBoxAllStatusCheck();
        }

        /// <summary>
        /// 当用户选择模板时
        /// </summary>
        /// <param name="obj"></param>
        private void OnClickTemplateCommand(object obj)
        {
            if (obj is TemplateModel templateModel)
            {
                //目前只显示主电
                TemplateModel = templateModel;//当前所在的模板
                foreach (var item in TemplateList)
                {
                    item.IsSelected = false;
                }
                templateModel.IsSelected = !templateModel.IsSelected;//选中模板
                IsCurrentExcuteSelected = false;
                LoadTemplatePolicyList(templateModel);
                ResetAllCheckBox();
                CheckBoxAllStatusCheck();
            }
        }

        /// <summary>
        /// The grid rows become the template's own policy objects. Each row is stamped with the
        /// current PowerType's name and device type, replacing whatever was saved, so a template
        /// saved under another power type shows the current one.
        /// </summary>
        private void LoadTemplatePolicyList(TemplateModel templateModel)
        {
            CurrentPowerTimingPolicyList.Clear();
            CurrentPowerTimingPolicyList.AddRange(templateModel.PowerTimingPolicyList);
            foreach (var item in CurrentPowerTimingPolicyList)
            {
                item.PowerName = PowerType.PowerName;
                item.PowerType = PowerType.DeviceType;
            }
        }

        /// <summary>
        /// 点击增加模板
        /// </summary>
        /// <param name="obj"></param>
        private void OnAddTemplateCommand(object obj)
        {
            var newName = GetValidTemplateName(TemplateList);
            TemplateList.Add(new TemplateModel { Name = newName });
            CheckTemplateAddBtnStatus();
        }

        /// <summary>
        /// 检查加号按钮的状态
        /// </summary>
        private void CheckTemplateAddBtnStatus()
        {
            IsTemplateAddBtnEanbled = TemplateList.Count < MaxTemplateCount;
        }

        /// <summary>
        /// 保存到模板
        /// </summary>
        private void SaveTemplate()
        {
            string jsonString = JsonConvert.SerializeObject(TemplateList, Formatting.Indented);
            FileManager.WriteToFile(CommonFolderHelper.GetPowerPolicy(""), jsonString);
        }

        /// <summary>
        /// 获取有效的模板名称
        /// </summary>
        /// <param name="templateList"></param>
        /// <returns></returns>
        private string GetValidTemplateName(ObservableCollection<TemplateModel> templateList)
        {
            string newName;
            var template = ResourceDictionaryManager.GetResource("Control_PowerPolicyTemplate");
            int count = 1;
            do
            {
                newName = $"{template}{count++}";
            } while (templateList.Any(t => t.Name == newName));
            return newName;
        }

        /// <summary>
        /// 编辑模板
        /// </summary>
        /// <param name="obj"></param>
        private void OnEditTemplateCommand(object obj)
        {
            // 去除templateButtonControl.TemplateName两端的空格
            if (obj is TemplateButtonControl templateButtonControl)
            {
                if (templateButtonControl.DataContext is TemplateModel templateModel)
                {
                    var newName = templateButtonControl.TemplateName.Trim();
                    var originalName = templateButtonControl._originalTemplateName;

                    if (TemplateList.FirstOrDefault(t => t.Name == newName && t != templateButtonControl.DataContext) != null)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_NameExists"), ResultType.Fail);
                        templateModel.Name = originalName; // 恢复原始名称
                    }
                    //模板名称由数字、字母、特殊字符、括号及汉字组成，字符数范围为1-64
                    else if (!RegexHelper.IsTryMatch(newName, @"^[\p{L}\p{N}\p{M} ~!@#\$^&\-_+=.]{1,64}$"))
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_RenameFailed"), ResultType.Fail);
                        templateModel.Name = originalName; // 恢复原始名称
                    }
                    else
                    {
                        templateModel.Name = newName; // 应用新名称
                    }
                }
            }
        }

        /// <summary>
        /// 删除模板
        /// </summary>
        /// <param name="obj"></param>
        private void OnDeleteTemplateCommand(object obj)
        {
            if (obj is TemplateModel templateModel)
            {
                TemplateList.Remove(templateModel);
            }
            CheckTemplateAddBtnStatus();
        }

        /// <summary>
        /// 按下了增加按钮，增加单项
        /// </summary>
        /// <param name="obj"></param>
        private void OnAddItemCommand(object obj)
        {
            Add();
            CheckBoxAllStatusCheck();
        }

        /// <summary>
        /// Builds a one-off row with the next free begin time. Its date is today when the grid is
        /// empty. Otherwise it is the latest StartDate that parses; rows whose dates don't parse
        /// are ignored, and today is kept if none parse.
        /// </summary>
        private void Add()
        {
            // 本次增加的新的模式，不能加入PowerTimingPolicyList，暂存只供显示，应用时才能加入PowerTimingPolicyList
            PowerTimingPolicyModel tempCreateModel = new PowerTimingPolicyModel();
            tempCreateModel.BeginTime = GetBeginTime();
            //确定新增项的日期
            var newDate = System.DateTime.Now;
            if (CurrentPowerTimingPolicyList.Any())
            {
                //找出表格中当前最晚的日期
                DateTime latestDate = DateTime.MinValue;
                foreach (var item in CurrentPowerTimingPolicyList)
                {
                    if (DateTime.TryParse(item.StartDate, out DateTime itemDate))
                    {
                        if (itemDate > latestDate)
                        {
                            latestDate = itemDate;
                        }
                    }
                }

                // 将 DateTime 转换为 "yyyy-MM-dd" 格式的字符串
                if (latestDate != DateTime.MinValue)
                {
                    DateTime tempDate = latestDate;
                    // 00:00 暂时定义为流程1执行起始时间 流程1  00:00～08:00为停止扫描时间段
                    if (tempCreateModel.BeginTime == TimeSpan.Zero)
                    {
                        bool possAnotherDay = CurrentPowerTimingPolicyList.Any(existingItem => existingItem.BeginTime == new TimeSpan(23, 59, 00));
                        if (possAnotherDay)
                        {
                            tempDate = latestDate.AddDays(1);
                        }
                    }
                    else
                    {
                        //不在同一天的最新数据
                        var possAnotherDayList = CurrentPowerTimingPolicyList.Where(existingItem => existingItem.BeginTime == TimeSpan.Zero).ToList();

                        if (possAnotherDayList.Any())
                        {
                            DateTime anotherNewDate = DateTime.MinValue;
                            foreach (var item in possAnotherDayList)
                            {
                                if (DateTime.TryParse(item.StartDate, out DateTime itemDate))
                                {
                                    if (itemDate > anotherNewDate)
                                    {
                                        anotherNewDate = itemDate;
                                    }
                                }
                            }
                            if (anotherNewDate != DateTime.MinValue)
                            {
                                tempDate = anotherNewDate;
                            }
                        }
                    }
                    newDate = tempDate;
                }
            }

            tempCreateModel.ShowIcon = false;
            tempCreateModel.PowerType = PowerType.DeviceType;
            tempCreateModel.PowerName = PowerType.PowerName;
            tempCreateModel.RepeatType = RepeatEnum.NoRepeat;
            tempCreateModel.StartDate = newDate.ToString("yyyy-MM-dd");
            tempCreateModel.EndDate = newDate.ToString("yyyy-MM-dd");
            tempCreateModel.EffectDate = tempCreateModel.StartDate + "～" + tempCreateModel.EndDate;
            tempCreateModel.IsUsed = true;
            // The new row is shown and then copied straight into the backing label or template
            // list by UpdateCurrentList. Selecting it sets IsEdit. SortList does nothing.
            CurrentPowerTimingPolicyList.Add(tempCreateModel);
            UpdateCurrentList();
            PowerTimingPolicy = tempCreateModel;
            SortList();
        }

        /// <summary>
        /// IsCurrentExcuteSelected decides the target: the label policies when true, the open
        /// template when false.
        /// </summary>
        private void UpdateCurrentList()
        {
            if (IsCurrentExcuteSelected)
            {
                UpdateItemToCurrentExcuteList();
            }
            else
            {
                UpdateItemToCurrentTemplateList();
            }
        }

        /// <summary>
        /// 上电策略单独处理一页
        /// </summary>
        private void UpdateItemToCurrentExcuteList()
        {
            foreach (var item in AllPowerLabelPolicyList)
            {
                //目前只显示主电
                if (item.Type == PowerType.PowerName)
                {
                    item.PowerTimingPolicyList.Clear();
                    item.PowerTimingPolicyList.AddRange(CurrentPowerTimingPolicyList);
                }
            }
        }

        /// <summary>
        /// 上电策略单独处理一页
        /// </summary>
        private void UpdateItemToCurrentTemplateList()
        {
            TemplateModel.PowerTimingPolicyList.Clear();
            TemplateModel.PowerTimingPolicyList.AddRange(CurrentPowerTimingPolicyList);
        }

        /// <summary>
        /// Suggests 08:00 for an empty grid. Otherwise it suggests the latest begin time plus one
        /// minute, wrapped past midnight. It then moves forward one minute at a time past any time
        /// already used. For example, rows at 08:00 and 08:01 give 08:02, and a row at 23:59 gives
        /// 00:00.
        /// </summary>
        private TimeSpan GetBeginTime()
        {
            TimeSpan recommendedTime = new TimeSpan(8, 0, 0);//可推荐的时间段

            HashSet<TimeSpan> usedTimeSpans = new HashSet<TimeSpan>(CurrentPowerTimingPolicyList.Select(item => item.BeginTime));

            if (CurrentPowerTimingPolicyList.Any())
            {
                var maxTimeExistingItem = CurrentPowerTimingPolicyList.FirstOrDefault(p => p.BeginTime == CurrentPowerTimingPolicyList.Max(a => a.BeginTime));
                //获取表格中当前普通模式执行时间最大值，加一分钟得到推荐执行时间
                if (maxTimeExistingItem != null)
                {
                    recommendedTime = maxTimeExistingItem.BeginTime.Add(TimeSpan.FromMinutes(1));
                    //每天24小时 24 * 60 = 1440 分钟 = 1天
                    if (recommendedTime >= TimeSpan.FromDays(1))
                    {
                        recommendedTime = recommendedTime.Subtract(TimeSpan.FromDays(1));
                    }
                }
            }

            //不能恰好推荐之前已使用的时间
            //不重复的时间指针变化为之前已使用过的时间，需要不断自增1minute固到1天时间后，再查询之前没使用过的时间
            for (int minutes = 1440, i = 0; usedTimeSpans.Contains(recommendedTime) && i < minutes; i++)
            {
                recommendedTime = recommendedTime.Add(TimeSpan.FromMinutes(1));
                //每天24小时 24 * 60 = 1440 分钟 = 1天
                if (recommendedTime >= TimeSpan.FromDays(1))
                {
                    recommendedTime = recommendedTime.Subtract(TimeSpan.FromDays(1));
                }
            }
            return recommendedTime;
        }

        /// <summary>
        /// Suggests 18:00 for an empty grid, otherwise the latest end time plus one minute. Unlike
        /// GetBeginTime, it neither wraps past a day nor skips used times.
        /// </summary>
        private TimeSpan GetEndTime()
        {
            TimeSpan recommendedTime = new TimeSpan(18, 0, 0);//可推荐的时间段
            if (CurrentPowerTimingPolicyList.Any())
            {
                var maxTimeExistingItem = CurrentPowerTimingPolicyList.FirstOrDefault(p => p.EndTime == CurrentPowerTimingPolicyList.Max(a => a.EndTime));
                if (maxTimeExistingItem != null)
                {
                    recommendedTime = maxTimeExistingItem.EndTime.Add(TimeSpan.FromMinutes(1));
                }
            }
            return recommendedTime;
        }

        private void SortList()
        {
            //由于后期可能会拆成两天数据：分单项，多项时间天数不一致无法排序，故不排序。
        }

        /// <summary>
        /// Walking backwards means RemoveAt never shifts a row that is still to be visited. With
        /// rows 0 to 2 where rows 1 and 2 are checked, index 2 goes first and then index 1. The
        /// backing list is then synced, and the header checkbox becomes false if no rows remain.
        /// </summary>
        private void OnDeleteCommand(object obj)
        {
            for (int i = CurrentPowerTimingPolicyList.Count - 1; i > -1; i--)
            {
                if (CurrentPowerTimingPolicyList[i].IsChecked)
                {
                    CurrentPowerTimingPolicyList.RemoveAt(i);
                }
            }
            UpdateCurrentList();
            SortList();
            CheckBoxAllStatusCheck();
        }

        /// <summary>
        /// Reads PowerTimingPolicy as it stands when the command runs.
        /// </summary>
        private void OnSelectionChangedCommand(object obj)
        {
            Edit();
        }

        /// <summary>
        /// Mirror of RepeatWayChanged: copies the selected row's flags, repeat type and dates into
        /// the repeat editor. isUpdataing is raised for the whole copy so the editor's callback
        /// cannot write back. Dates are parsed with Convert.ToDateTime, which throws on a string it
        /// cannot read as a date.
        /// </summary>
        private void Edit()
        {
            if (RepeatUCViewMode != null && RepeatUCViewMode.RepeatModeInfo != null)
            {
                if (PowerTimingPolicy != null)
                {
                    isUpdataing = true;
                    RepeatUCViewMode.RepeatModeInfo.Week1 = PowerTimingPolicy.WeekSelect.IsCheckedMon;
                    RepeatUCViewMode.RepeatModeInfo.Week2 = PowerTimingPolicy.WeekSelect.IsCheckedTue;
                    RepeatUCViewMode.RepeatModeInfo.Week3 = PowerTimingPolicy.WeekSelect.IsCheckedWed;
                    RepeatUCViewMode.RepeatModeInfo.Week4 = PowerTimingPolicy.WeekSelect.IsCheckedThu;
                    RepeatUCViewMode.RepeatModeInfo.Week5 = PowerTimingPolicy.WeekSelect.IsCheckedFri;
                    RepeatUCViewMode.RepeatModeInfo.Week6 = PowerTimingPolicy.WeekSelect.IsCheckedSat;
                    RepeatUCViewMode.RepeatModeInfo.Week7 = PowerTimingPolicy.WeekSelect.IsCheckedSun;

                    RepeatUCViewMode.RepeatModeInfo.Data1 = PowerTimingPolicy.MonthSelect.IsNo1Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data2 = PowerTimingPolicy.MonthSelect.IsNo2Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data3 = PowerTimingPolicy.MonthSelect.IsNo3Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data4 = PowerTimingPolicy.MonthSelect.IsNo4Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data5 = PowerTimingPolicy.MonthSelect.IsNo5Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data6 = PowerTimingPolicy.MonthSelect.IsNo6Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data7 = PowerTimingPolicy.MonthSelect.IsNo7Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data8 = PowerTimingPolicy.MonthSelect.IsNo8Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data9 = PowerTimingPolicy.MonthSelect.IsNo9Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data10 = PowerTimingPolicy.MonthSelect.IsNo10Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data11 = PowerTimingPolicy.MonthSelect.IsNo11Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data12 = PowerTimingPolicy.MonthSelect.IsNo12Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data13 = PowerTimingPolicy.MonthSelect.IsNo13Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data14 = PowerTimingPolicy.MonthSelect.IsNo14Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data15 = PowerTimingPolicy.MonthSelect.IsNo15Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data16 = PowerTimingPolicy.MonthSelect.IsNo16Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data17 = PowerTimingPolicy.MonthSelect.IsNo17Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data18 = PowerTimingPolicy.MonthSelect.IsNo18Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data19 = PowerTimingPolicy.MonthSelect.IsNo19Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data20 = PowerTimingPolicy.MonthSelect.IsNo20Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data21 = PowerTimingPolicy.MonthSelect.IsNo21Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data22 = PowerTimingPolicy.MonthSelect.IsNo22Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data23 = PowerTimingPolicy.MonthSelect.IsNo23Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data24 = PowerTimingPolicy.MonthSelect.IsNo24Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data25 = PowerTimingPolicy.MonthSelect.IsNo25Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data26 = PowerTimingPolicy.MonthSelect.IsNo26Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data27 = PowerTimingPolicy.MonthSelect.IsNo27Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data28 = PowerTimingPolicy.MonthSelect.IsNo28Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data29 = PowerTimingPolicy.MonthSelect.IsNo29Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data30 = PowerTimingPolicy.MonthSelect.IsNo30Selected;
                    RepeatUCViewMode.RepeatModeInfo.Data31 = PowerTimingPolicy.MonthSelect.IsNo31Selected;
                    RepeatUCViewMode.RepeatModeInfo.RepeatTypeIndex = (int)PowerTimingPolicy.RepeatType;

                    // A one-off rule uses the start date for both ends. A permanent rule gets a
                    // null end, matching how RepeatWayChanged reads a null end date.
                    if (PowerTimingPolicy.RepeatType == RepeatEnum.NoRepeat)
                    {
                        RepeatUCViewMode.RepeatModeInfo.EffectiveStartDateTime = Convert.ToDateTime(PowerTimingPolicy.StartDate);
                        RepeatUCViewMode.RepeatModeInfo.EffectiveEndDateTime = Convert.ToDateTime(PowerTimingPolicy.StartDate);
                    }
                    else
                    {
                        RepeatUCViewMode.RepeatModeInfo.EffectiveStartDateTime = Convert.ToDateTime(PowerTimingPolicy.StartDate);
                        if (PowerTimingPolicy.IsPermanent)
                        {
                            RepeatUCViewMode.RepeatModeInfo.EffectiveEndDateTime = null;
                        }
                        else
                        {
                            RepeatUCViewMode.RepeatModeInfo.EffectiveEndDateTime = Convert.ToDateTime(PowerTimingPolicy.EndDate);
                        }
                    }

                    isUpdataing = false;
                }
            }
        }

        /// <summary>
        /// Copies the header checkbox value into every row. isAllCheck makes any row-level
        /// CheckUpCommand raised during the loop return early.
        /// </summary>
        private void OnIsCheckedAllCommand(object obj)
        {
            isAllCheck = true;
            foreach (var item in CurrentPowerTimingPolicyList)
            {
                item.IsChecked = IsCheckedAll;
            }
            isAllCheck = false;
        }

        private void OnCheckUpCommand(object obj)
        {
            if (isAllCheck)
            {
                return;
            }
            CheckBoxAllStatusCheck();
        }

        /// <summary>
        /// Unchecks every row. Callers then recount the header, which gives false.
        /// </summary>
        private void ResetAllCheckBox()
        {
            foreach (var item in CurrentPowerTimingPolicyList)
            {
                item.IsChecked = false;
            }
        }

        /// <summary>
        /// 是否全选的状态检查
        /// </summary>
        private void CheckBoxAllStatusCheck()
        {
            if (CurrentPowerTimingPolicyList.Count <= 0)
            {
                IsCheckedAll = false;
                return;
            }

            IsCheckedAll = CurrentPowerTimingPolicyList.All(item => item.IsChecked);
        }
        /// <summary>
        /// 确认保存设置
        /// </summary>
        /// <returns></returns>
        private void OnConfirmCommand(object obj)
        {
            if (IsExsitSameTime())
            {
                SaveTemplate();
                SetPowerPolicyInfo();
            }
        }

        /// <summary>
        /// Counts distinct begin times and compares that with the row count. Rows at 08:00, 08:00
        /// and 09:00 give 2 against 3, so an info message is shown and false is returned. An empty
        /// grid gives 0 against 0 and returns true.
        /// </summary>
        private bool IsExsitSameTime()
        {
            List<TimeSpan> allTimeList = new List<TimeSpan>();
            for (int i = 0; i < CurrentPowerTimingPolicyList.Count; i++)
            {
                if (!allTimeList.Contains(CurrentPowerTimingPolicyList[i].BeginTime))
                {
                    allTimeList.Add(CurrentPowerTimingPolicyList[i].BeginTime);
                }
            }
            if (allTimeList.Count != CurrentPowerTimingPolicyList.Count)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_RuleExsit"), ResultType.Info);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 将当前修改的PowerType的数据更新到AllPolicy
        /// </summary>
        /// <param name="allPowerLabelPolicyList"></param>
        /// <param name="currentPowerTimingPolicyList"></param>
        /// <returns></returns>
        private ObservableCollection<PowerLabelPolicyModel> CombinePowerLabelPolicy(ObservableCollection<PowerLabelPolicyModel> allPowerLabelPolicyList, ObservableCollection<PowerTimingPolicyModel> currentPowerTimingPolicyList)
        {
            var tempPowerLabelPolicyModel = new ObservableCollection<PowerLabelPolicyModel>();
            var powerLabelPolicy = allPowerLabelPolicyList.FirstOrDefault(p => p.Type == PowerType.PowerName);
            if (powerLabelPolicy != null)
            {
                if (CheckMode)
                {
                    powerLabelPolicy.Enable = true;
                }
                powerLabelPolicy.PowerTimingPolicyList.Clear();
                powerLabelPolicy.PowerTimingPolicyList.AddRange(currentPowerTimingPolicyList);
                tempPowerLabelPolicyModel.Add(powerLabelPolicy);
            }
            foreach (var item in allPowerLabelPolicyList)
            {
                // 只保存主电
                if (item.Type != PowerType.PowerName)
                {
                    tempPowerLabelPolicyModel.Add(item);
                }
            }
            return tempPowerLabelPolicyModel;
        }

        /// <summary>
        /// 设置上/关电策略
        /// </summary>
        public async Task<bool> SetPowerPolicyInfo()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            IsSetSucceed = false;
            if (!AllPowerLabelPolicyList.Any(p => p.Type == PowerType.PowerName))
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_GetInfoFail"), ResultType.Fail);
                tcs.SetResult(false);
                return tcs.Task.Result;
            }
            var allPolicy = CombinePowerLabelPolicy(AllPowerLabelPolicyList, CurrentPowerTimingPolicyList);
            //支持哪个图像设置其对应的电源策略
            if (!await SetPowerLabelPolicyInfo(allPolicy))
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_TimeSetFail"), ResultType.Fail, 3);
                tcs.SetResult(false);
                return tcs.Task.Result;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_TimeSetSuccess"), ResultType.Success);
            AllPowerLabelPolicyList = allPolicy;
            IsSetSucceed = true;
            tcs.SetResult(true);
            _dialog?.Close();
            return tcs.Task.Result;
        }

        /// <summary>
        /// 图像--上/关电只设置主电
        /// </summary>
        /// <param name="powerTimingPolicyList"></param>
        /// <returns></returns>
        private Task<bool> SetPowerLabelPolicyInfo(ObservableCollection<PowerLabelPolicyModel> powerTimingPolicyList)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            PowerService.Instance.SetPowerLabelConfigPolicy(PowerConvert.ConvertPowerLabel(powerTimingPolicyList), (result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    tcs.SetResult(true);
                }
                else
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                    tcs.SetResult(false);
                }
            });
            return tcs.Task;
        }

        #endregion
    }
}
