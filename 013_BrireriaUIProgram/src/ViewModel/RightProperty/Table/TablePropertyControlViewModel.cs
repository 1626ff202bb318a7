/*
 * Drives the property panel of a table widget. It ties the widget's TableInfo metadata to three
 * display-style flags (static, page switch, scroll), to the page-switch animation settings and to
 * the scroll speed, and writes each edited value back into that metadata before refreshing the
 * preview and saving. OnSetWidgetData is the entry point: it detaches both change handlers, loads
 * or creates the metadata, derives panel state from it, pushes it to the preview and then
 * reattaches the handlers, so loading itself saves nothing. Editing in the table editor window and
 * importing an .xlsx file both end in UpdateWidgetDataByFile, which checks the cell count,
 * rebuilds the metadata from the file and reloads the panel. Whether the play duration can be seen
 * and edited is computed from the JT flag, the display style and the device's page-duration
 * capability.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.WindowsAPICodePack.Dialogs;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.Table;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Brireria.UI.Program.View;
using Brireria.UI.Program.View.BottomTab;
using Config;

namespace Brireria.UI.Program.ViewModel.RightProperty.Table
{
    public class TablePropertyControlViewModel : WidgetPropertyBaseViewModel
    {
        /// <summary>
        /// 最大允许导入的单元格数量限制
        /// </summary>
        private const int MaxImportCells = 10000; // 最大允许导入的单元格数量（可根据需求调整）

        /// <summary>
        /// Device set through OnSetDeviceModel. IsDurationEnabled reads its page-duration
        /// capability when page switch or scroll is active.
        /// </summary>
        private DeviceModel _deviceModel;
        
        /// <summary>
        /// 设备型号
        /// </summary>
        public override void OnSetDeviceModel(DeviceModel deviceModel)
        {
            base.OnSetDeviceModel(deviceModel);
            _deviceModel = deviceModel;
            if (deviceModel != null)
            {
                var supportPageDuration = deviceModel.IsSupportPageDuration();
                NLogHelper.LogDebug(
                    $"表格媒体播放时长控制：设备 {deviceModel.Sn} (产品: {deviceModel.ProductName}) 是否支持页面按时长播放: {supportPageDuration}");
            }
            else
            {
                NLogHelper.LogDebug("表格媒体播放时长控制：设备模型为空，使用默认能力集（不支持页面按时长播放）");
            }
            // The two duration properties are computed getters with no backing field, so bindings
            // only re-read them when these notifications are raised. A device change alters the
            // capability they depend on.
            RaisePropertyChanged(nameof(IsDurationVisible));
            RaisePropertyChanged(nameof(IsDurationEnabled));
        }

        /// <summary>
        /// Hides the base property with new, so that a real change also re-notifies the computed
        /// duration properties. Assignments made through a reference typed as the base class go
        /// straight to the base property and skip this setter.
        /// </summary>
        public new bool IsJt
        {
            get { return base.IsJt; }
            set
            {
                if (base.IsJt != value)
                {
                    base.IsJt = value;
                    RaisePropertyChanged(nameof(IsDurationVisible));
                    RaisePropertyChanged(nameof(IsDurationEnabled));
                }
            }
        }
        /// <summary>
        /// Upper bound for the animation duration. It starts from the widget's Duration in
        /// OnSetWidgetData, is then overwritten by RemainDuration in initAnimation, and follows
        /// every later RemainDuration change.
        /// </summary>
        private long _maxAnimation;
        public long MaxAnimation
        {
            get => _maxAnimation;
            set => SetProperty(ref _maxAnimation, value);
        }

        private ObservableCollection<DragWidgetItem<WidgetMediaStore>> _widgetItems = new ObservableCollection<DragWidgetItem<WidgetMediaStore>>();

        private string _filterText;

        private OfficeFilterType _filterType;

        private SortModel _sortModel;

        private Visibility _noDataVisibility;
        /// <summary>
        /// Only one of the three display flags is meant to be true; OnDisplayChanged sets all three
        /// on every widget load, so these initial values are replaced there.
        /// </summary>
        private bool _isPageStatic = true;
        private bool _isPageSwitch = true;
        private bool _isScroll = false;
        private string _AnimationName;
        /// <summary>
        /// Time each page stays shown, in milliseconds (the clamp log in InAnimationDuration
        /// reports ms). It also caps InAnimationDuration.
        /// </summary>
        private int _remainDuration = 1000;
        private MemberValue _selectedAnimationType;
        private bool _isMaxAnimationEnabled;
        private ObservableCollection<MemberValue> _animationTypeList;
        private long _inAnimationDuration;
        private int _speedStep = 3;
        /// <summary>
        /// Preview control for the selected widget, looked up by UUID in OnSetWidgetData. If the
        /// lookup does not return a TableWidgetPreview, the previous reference is kept.
        /// </summary>
        private TableWidgetPreview previewWidget;
        private TableInfo _tabMediaInfo;
        private int _noSupportMediaTypeCont = 0;

        /// <summary>
        /// All commands are always executable. AnimationTypeList is filled here because
        /// initAnimation matches the stored animation type against it. Setting IsPageStatic to true
        /// raises nothing, since the field already holds true.
        /// </summary>
        public TablePropertyControlViewModel()
        {
            this.EidtBtnCommand = new DelegateCommand<object>(this.OnEditBtnCommand, (arg => true));
            this.InportBtnCommand = new DelegateCommand<object>(this.OnInportBtnCommand, (arg => true));
            DisplayTypeChange = new DelegateCommand<object>(OnDisplayChanged, (arg => true));
            AnimationSearchCommand = new DelegateCommand<object>(OnAnimationSearchCommand, (arg => true));
            AnimationTypeList = new ObservableCollection<MemberValue>(new MemberValue().GetAnimationTypeList());
            IsPageStatic = true;
        }

        protected override void OnSetWidgetData(WidgetData value)
        {
            // A null widget leaves the panel state untouched.
            if (value == null)
                return;

            MaxAnimation = value.Duration;
            // Handlers are removed before anything is assigned. The property writes in
            // initAnimation then do not reach ModelPropertyChanged, so nothing is saved while
            // loading. Removing before adding also keeps a single subscription when the same
            // widget is loaded again, for example from UpdateWidgetDataByFile.
            value.PropertyChanged -= this.SelectWidgetPropertyChanged;
            this.PropertyChanged -= this.ModelPropertyChanged;
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_Table"), value.ZOrder);
            if (PreviewManager.Instance.GetWidgetPreview(value.Uuid.ToString()) is TableWidgetPreview widgetPreview)
            {
                previewWidget = widgetPreview;
            }
            // Order matters: the metadata must exist before initAnimation reads it, and SetPreview
            // sends the finished metadata to the preview.
            initTabMediaInfo();
            initAnimation();
            SetPreview();
            // Reattached last, so only user edits made after loading reach the save path.
            value.PropertyChanged += this.SelectWidgetPropertyChanged;
            this.PropertyChanged += this.ModelPropertyChanged;
        }

        public override void OnWidgetDoubleClick()
        {
            OnEditBtnCommand(null);
        }

        /// <summary>
        /// Creates any missing nested style objects, so that the writes in ModelPropertyChanged can
        /// dereference them directly. It then chooses the display flags from the stored type and
        /// copies the stored values into the panel properties.
        /// </summary>
        private void initAnimation()
        {
            TabMediaInfoData.Content ??= new TableContent();
            TabMediaInfoData.Content.DisplayStyle.PageSwitchAttributes ??= new PageSwitchAttributes();
            TabMediaInfoData.Content.DisplayStyle.ScrollAttributes ??= new ScrollAttributes();
            TabMediaInfoData.Content.DisplayStyle.ScrollAttributes.Effect ??= new ScrollEffect();
            if (TabMediaInfoData.Content.DisplayStyle.Type == SwitchingType.PAGE_SWITCH)
            {
                // These are the same strings the DisplayTypeChange command passes. Any other
                // stored type, including STATIC, falls through to static.
                OnDisplayChanged("Page_Switch");
            }
            else if (TabMediaInfoData.Content.DisplayStyle.Type == SwitchingType.SCROLL)
            {
                OnDisplayChanged("Page_Scroll");
            }
            else
            {
                OnDisplayChanged(null);
            }
            RaisePropertyChanged(nameof(IsDurationVisible));
            RaisePropertyChanged(nameof(IsDurationEnabled));
            
            //初始化数据
            if (TabMediaInfoData.Content?.DisplayStyle?.PageSwitchAttributes != null)
            {
                // RemainDuration is set before InAnimationDuration because that setter clamps to
                // the current RemainDuration. With a stored remain of 500 and an in-animation of
                // 800, the panel shows 500, while the metadata keeps 800 because the change
                // handler is detached.
                RemainDuration = TabMediaInfoData.Content.DisplayStyle.PageSwitchAttributes.RemainDuration;
                InAnimationDuration = TabMediaInfoData.Content.DisplayStyle.PageSwitchAttributes.InAnimation.Duration;
                // Matched by Mvalue; the result is null when no entry matches. The setter also
                // recomputes IsMaxAnimationEnabled.
                SelectedAnimationType =
                    AnimationTypeList.FirstOrDefault(x => x.Mvalue == TabMediaInfoData.Content.DisplayStyle.PageSwitchAttributes.InAnimation.Type);
                MaxAnimation = RemainDuration;
            }
            
            if (TabMediaInfoData.Content?.DisplayStyle?.ScrollAttributes?.Effect != null)
            {
                SpeedStep = TabMediaInfoData.Content.DisplayStyle.ScrollAttributes.Effect.Speed;
                // Scroll direction and pixel-speed mode are forced on every load and written
                // straight into the metadata. They are persisted only when a later change reaches
                // SaveWidgetData.
                TabMediaInfoData.Content.DisplayStyle.ScrollAttributes.Effect.MoveType = MoveType.PAN_LEFT;
                TabMediaInfoData.Content.DisplayStyle.ScrollAttributes.Effect.SpeedByPixelEnable = false;
            }
        }

        /// <summary>
        /// Uses the widget's own Metadata object when it already is a TableInfo, so panel edits
        /// change it in place. Otherwise it converts the metadata through GetMetadata, or starts
        /// from an empty TableInfo, and stores the result back. Either way TabMediaInfoData and
        /// SelectWidget.Metadata end up as the same instance.
        /// </summary>
        private void initTabMediaInfo()
        {
            // 直接使用现有的强类型Metadata
            if (SelectWidget?.Metadata is TableInfo tabMediaInfo)
            {
                TabMediaInfoData = tabMediaInfo;
            }
            else
            {
                TabMediaInfoData = SelectWidget?.GetMetadata<TableInfo>() ?? new TableInfo();
                SelectWidget.Metadata = TabMediaInfoData;
            }
        }

        /// <summary>
        /// Maps each panel property change to its field in the metadata's DisplayStyle, then
        /// refreshes the preview and saves. Cases that return skip both steps. Properties with no
        /// case, such as MaxAnimation, FilterText or IsMaxAnimationEnabled, fall through the switch
        /// and still refresh and save.
        /// </summary>
        protected virtual void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IsPageStatic):
                    // A style change notifies both the flag turned off and the flag turned on.
                    // Only the true side writes the type; the false notifications return without
                    // saving.
                    if (!IsPageStatic)
                        return;
                    TabMediaInfoData.Content.DisplayStyle.Type = SwitchingType.STATIC;
                    break;
                case nameof(IsPageSwitch):
                    if (!IsPageSwitch)
                        return;
                    TabMediaInfoData.Content.DisplayStyle.Type = SwitchingType.PAGE_SWITCH;
                    
                    // On the first switch to page mode with no matched animation, the first list
                    // entry and a 1000 ms duration are used. Assigning SelectedAnimationType
                    // re-enters this handler for its own case before the two direct writes below.
                    if (SelectedAnimationType == null)
                    {
                        SelectedAnimationType = AnimationTypeList.FirstOrDefault();
                        TabMediaInfoData.Content.DisplayStyle.PageSwitchAttributes.InAnimation.Type =
                            SelectedAnimationType?.Mvalue ?? 0;
                        TabMediaInfoData.Content.DisplayStyle.PageSwitchAttributes.InAnimation.Duration = 1000;
                    }
                    break;
                case nameof(RemainDuration):
                    TabMediaInfoData.Content.DisplayStyle.PageSwitchAttributes.RemainDuration = RemainDuration;
                    break;
                case nameof(InAnimationDuration):
                    TabMediaInfoData.Content.DisplayStyle.PageSwitchAttributes.InAnimation.Duration =
                        InAnimationDuration;
                    break;
                case nameof(SelectedAnimationType):
                    TabMediaInfoData.Content.DisplayStyle.PageSwitchAttributes.InAnimation.Type =
                        SelectedAnimationType?.Mvalue ?? 0;
                    
                    // 当选择"无动画"时，自动设置动画时长为0
                    if (SelectedAnimationType?.Mvalue == 0)
                    {
                        InAnimationDuration = 0;
                    }
                    // 当选择其他动画类型且当前动画时长小于最小值10ms时，自动调整为合理值
                    else if (InAnimationDuration < 10)
                    {
                        // Example: RemainDuration 600 and InAnimationDuration 5 give min(1000,
                        // 600) = 600. With RemainDuration 0 the result is 1000, and the setter
                        // keeps it because its clamp only applies when RemainDuration is positive.
                        // The assignment re-enters this handler, which writes the duration and
                        // saves.
                        var newDuration = Math.Min(1000, RemainDuration > 0 ? RemainDuration : 1000);
                        InAnimationDuration = newDuration;
                    }
                    break;
                case nameof(IsScroll):
                    if (!IsScroll)
                        return;
                    TabMediaInfoData.Content.DisplayStyle.Type = SwitchingType.SCROLL;
                    // Parsing the name of PAN_LEFT yields PAN_LEFT itself, the same direction
                    // initAnimation forces.
                    TabMediaInfoData.Content.DisplayStyle.ScrollAttributes.Effect.MoveType =
                        (MoveType)Enum.Parse(typeof(MoveType), MoveType.PAN_LEFT.ToString());
                        TabMediaInfoData.Content.DisplayStyle.ScrollAttributes.Effect.SpeedByPixelEnable = false;
                    break;
                case nameof(SpeedStep):
                    TabMediaInfoData.Content.DisplayStyle.ScrollAttributes.Effect.Speed = SpeedStep;
                    break;
                // Selection changes do not touch the metadata, so nothing is written or saved for
                // them.
                case nameof(SelectWidget):
                case nameof(SelectWidgetContainer):
                    return;
                case nameof(IsDurationVisible):
                case nameof(IsDurationEnabled):
                    // 这些属性由各自的 getter 计算，不需要处理
                    return;
            }
            // The preview is refreshed before the save, both from the same TableInfo instance.
            SetPreview();
            SaveWidgetData();
        }

        /// <summary>
        /// Handles changes raised by the widget itself. A Duration change is passed to a freshly
        /// looked-up preview and saved with the duration-recalculation flag set; any other widget
        /// property only triggers a plain save.
        /// </summary>
        private void SelectWidgetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var widgetPreview = PreviewManager.Instance.GetWidgetPreview(SelectWidget?.Uuid.ToString());

            if (e.PropertyName == "Duration")
            {
                widgetPreview?.SetWidgetDuration(SelectWidget == null ? 0 : SelectWidget.Duration);
                SetPreview();
                SaveWidgetDataWithDurationRecalculate(true);
            }
            else
            {
                SaveWidgetData();
            }
        }
        /// <summary>
        /// The setter raises the notification even when the same collection instance is assigned.
        /// </summary>
        public ObservableCollection<DragWidgetItem<WidgetMediaStore>> WidgetItems
        {
            get => _widgetItems;
            set
            {
                _widgetItems = value;
                this.RaisePropertyChanged("WidgetItems");
            }
        }
        public string FilterText
        {
            get => _filterText;
            set => this.SetProperty(ref _filterText, value);
        }

        public OfficeFilterType FilterType
        {
            get => _filterType;
            set => this.SetProperty(ref _filterType, value);
        }

        public SortModel SortModel
        {
            get => _sortModel;
            set => SetProperty(ref _sortModel, value);
        }

        public Visibility NoDataVisibility
        {
            get => _noDataVisibility;
            set => SetProperty(ref _noDataVisibility, value);
        }

        /// <summary>
        /// Each of the three flag setters logs and re-notifies the duration properties only on a
        /// real change. ModelPropertyChanged reacts to the notification that SetProperty raises.
        /// </summary>
        public bool IsPageStatic
        {
            get => _isPageStatic;
            set
            {
                var oldValue = _isPageStatic;
                if (SetProperty(ref _isPageStatic, value))
                {
                    NLogHelper.LogDebug($"表格媒体播放时长控制：显示样式已变更 静态: {oldValue} -> {value}，将更新播放时长显示和可用性状态");
                    RaisePropertyChanged(nameof(IsDurationVisible));
                    RaisePropertyChanged(nameof(IsDurationEnabled));
                }
            }
        }

        public bool IsPageSwitch
        {
            get => _isPageSwitch;
            set
            {
                var oldValue = _isPageSwitch;
                if (SetProperty(ref _isPageSwitch, value))
                {
                    NLogHelper.LogDebug($"表格媒体播放时长控制：显示样式已变更 翻页: {oldValue} -> {value}，将更新播放时长显示和可用性状态");
                    RaisePropertyChanged(nameof(IsDurationVisible));
                    RaisePropertyChanged(nameof(IsDurationEnabled));
                }
            }
        }

        public bool IsScroll
        {
            get => _isScroll;
            set
            {
                var oldValue = _isScroll;
                if (SetProperty(ref _isScroll, value))
                {
                    NLogHelper.LogDebug($"表格媒体播放时长控制：显示样式已变更 滚动: {oldValue} -> {value}，将更新播放时长显示和可用性状态");
                    RaisePropertyChanged(nameof(IsDurationVisible));
                    RaisePropertyChanged(nameof(IsDurationEnabled));
                }
            }
        }

        /// <summary>
        /// 播放时长是否可见
        /// JT模式下始终隐藏；
        /// 非JT模式下，所有页面显示模式都可见（静态、翻页、滚动）
        /// </summary>
        public bool IsDurationVisible
        {
            // Returns true whenever the program is not JT; pageStyle only feeds the log text. The
            // getter logs on every read by a binding.
            get
            {
                // JT模式下始终隐藏播放时长
                if (IsJt)
                {
                    NLogHelper.LogDebug($"表格媒体播放时长控制：IsDurationVisible = false (原因: JT节目)");
                    return false;
                }

                // 非JT模式下，所有显示样式都可见
                var pageStyle = IsPageStatic ? "STATIC" : IsPageSwitch ? "PAGE_SWITCH" : IsScroll ? "SCROLL" : "UNKNOWN";
                NLogHelper.LogDebug($"表格媒体播放时长控制：IsDurationVisible = true (显示样式: {pageStyle})");
                return true;
            }
        }

        /// <summary>
        /// 播放时长是否可编辑
        /// 根据显示样式和设备能力决定：
        /// - 静态页面：始终可编辑
        /// - 翻页或滚动：如果设备不支持按页切换时长，则可编辑（能力为不支持时可编辑）
        /// </summary>
        public bool IsDurationEnabled
        {
            // Examples: page switch on a device that reports page-duration support gives false,
            // and scroll on a device without it gives true. The final true is reached only when
            // all three flags are false, which OnDisplayChanged never leaves.
            get
            {
                // JT模式下禁用编辑
                if (IsJt)
                {
                    NLogHelper.LogDebug($"表格媒体播放时长控制：IsDurationEnabled = false (原因: JT节目)");
                    return false;
                }

                // 静态页面：始终可编辑
                if (IsPageStatic)
                {
                    NLogHelper.LogDebug($"表格媒体播放时长控制：IsDurationEnabled = true (显示样式: STATIC，静态时始终可用)");
                    return true;
                }

                // 翻页或滚动：根据设备能力决定
                // 能力为false（不支持）时，可编辑；能力为true（支持）时，不可编辑（使用页面时长）
                if (IsPageSwitch || IsScroll)
                {
                    var supportPageDuration = _deviceModel.IsSupportPageDuration();
                    var canEdit = !supportPageDuration;

                    // The null check here only shapes the log text.
                    var deviceInfo = _deviceModel != null ? $"设备 {_deviceModel.Sn}" : "设备为空";
                    var pageStyleStr = IsPageSwitch ? "PAGE_SWITCH" : "SCROLL";
                    var reason = supportPageDuration
                        ? $"设备支持页面按时长播放，{pageStyleStr}时禁用播放时长编辑"
                        : $"设备不支持页面按时长播放，{pageStyleStr}时允许编辑播放时长";

                    NLogHelper.LogDebug(
                        $"表格媒体播放时长控制：IsDurationEnabled = {canEdit} (显示样式: {pageStyleStr}, {deviceInfo}, 能力集IsSupportPageDuration: {supportPageDuration}, 原因: {reason})");
                    return canEdit;
                }

                // 其他情况（理论上不会到达这里）
                NLogHelper.LogDebug($"表格媒体播放时长控制：IsDurationEnabled = true (显示样式: UNKNOWN，其他情况默认可用)");
                return true;
            }
        }

        public ICommand DisplayTypeChange { get; set; }

        /// <summary>
        /// Leaves exactly one flag true. Each setter raises ModelPropertyChanged, where only the
        /// flag turned on writes the display type and saves. Any parameter other than the two
        /// strings, null included, selects static, because Equals compares string contents.
        /// </summary>
        private void OnDisplayChanged(object obj)
        {
            if (Equals(obj, "Page_Scroll"))
            {
                IsScroll = true;
                IsPageSwitch = false;
                IsPageStatic = false;
            }
            else if (Equals(obj, "Page_Switch"))
            {
                IsScroll = false;
                IsPageSwitch = true;
                IsPageStatic = false;
            }
            else
            {
                IsPageSwitch = false;
                IsScroll = false;
                IsPageStatic = true;
            }
            // DisplayTypeChange 触发时，也需要更新播放时长显示和可用性状态
            RaisePropertyChanged(nameof(IsDurationVisible));
            RaisePropertyChanged(nameof(IsDurationEnabled));
        }
        
        /// <summary>
        /// Example: with InAnimationDuration at 800, setting this to 500 sets MaxAnimation to 500
        /// and lowers InAnimationDuration to 500. Each of those raises its own notification, so
        /// ModelPropertyChanged writes and saves for each one.
        /// </summary>
        public int RemainDuration 
        { 
            get => _remainDuration; 
            set
            {
                if (SetProperty(ref _remainDuration, value))
                {
                    MaxAnimation = value;
                    
                    // 当页面持续时间减少时，自动调整动画时长
                    if (InAnimationDuration > value)
                    {
                        InAnimationDuration = value;
                    }
                }
            }
        }
        
        public string AnimationName { get => _AnimationName; set => SetProperty(ref _AnimationName, value); }
        /// <summary>
        /// IsMaxAnimationEnabled is recomputed on every assignment, even an unchanged one. It is
        /// false only for the entry whose ResourceKey is "AnimationType1", and true for null.
        /// </summary>
        public MemberValue SelectedAnimationType
        {
            get => _selectedAnimationType;
            set
            {
                SetProperty(ref _selectedAnimationType, value);
                if (value != null && value.ResourceKey == "AnimationType1")
                {
                    IsMaxAnimationEnabled = false;
                }
                else
                {
                    IsMaxAnimationEnabled = true;
                }
            }
        }

        public bool IsMaxAnimationEnabled
        {
            get => _isMaxAnimationEnabled;
            set => SetProperty(ref _isMaxAnimationEnabled, value);
        }

        public ObservableCollection<MemberValue> AnimationTypeList
        {
            get => _animationTypeList;
            set => SetProperty(ref _animationTypeList, value);
        }
        public ICommand AnimationSearchCommand { get; set; }
        /// <summary>
        /// Parameters that are not MemberValue are ignored. Otherwise the shown name and the
        /// selection both follow the chosen entry.
        /// </summary>
        public void OnAnimationSearchCommand(object obj)
        {
            if (obj is MemberValue member)
            {
                AnimationName = member.Member;
                SelectedAnimationType = member;
            }
        }
        /// <summary>
        /// Values above a positive RemainDuration are clamped to it, for example 1500 with a page
        /// time of 1000 becomes 1000. When RemainDuration is 0 or less, any value is kept.
        /// </summary>
        public long InAnimationDuration
        {
            get => _inAnimationDuration;
            set
            {
                var adjustedValue = value;
                
                // 确保进入动画时长不超过页面持续时间
                if (RemainDuration > 0 && adjustedValue > RemainDuration)
                {
                    adjustedValue = RemainDuration;
                    NLogHelper.LogDebug($"特效时长 {value}ms 超过每页时长 {RemainDuration}ms，已自动调整为 {RemainDuration}ms");
                }
                
                SetProperty(ref _inAnimationDuration, adjustedValue);
            }
        }
        public int SpeedStep { get => _speedStep; set => SetProperty(ref _speedStep, value); }
        /// <summary>
        /// After initTabMediaInfo this is the widget's own Metadata instance, so every write below
        /// changes the widget directly.
        /// </summary>
        public TableInfo TabMediaInfoData { get => _tabMediaInfo; set => SetProperty(ref _tabMediaInfo, value); }

        public ICommand EidtBtnCommand { get; set; }

        /// <summary>
        /// Resolves a working copy in the table media folder. A widget with a source file gets
        /// "widgetId_fileName", copied only if it is missing; for example widgetId 7 and source
        /// sales.xlsx give 7_sales.xlsx. A widget without one gets "Uuid.xlsx", which becomes its
        /// OriginalDataSource.
        /// </summary>
        public void OnEditBtnCommand(object obj)
        {
            if (SelectWidgetContainer == null || SelectWidget == null)
                return;

            string filePath;
            if (SelectWidget?.OriginalDataSource != null)
            {
                var fileName = SelectWidget.widgetId.ToString()+"_" + Path.GetFileName(SelectWidget.OriginalDataSource);
                filePath = Path.Combine(CommonFolderHelper.TableMediaFolder, fileName);

                if (!File.Exists(filePath) && File.Exists(SelectWidget.OriginalDataSource))
                {
                    FileHelper.Copy(SelectWidget.OriginalDataSource, filePath);
                }
            }
            else
            {
                filePath = Path.Combine(CommonFolderHelper.TableMediaFolder,
                    SelectWidget.Uuid.ToString() + ".xlsx");
                SelectWidget.OriginalDataSource = filePath;
            }

            // 如果文件不存在，尝试从OriginalDataSource复制或创建新文件
            if (!File.Exists(filePath) && !File.Exists(SelectWidget.OriginalDataSource))
            {
                // When neither the working copy nor the source exists, the template is copied and
                // filled from the widget's current table metadata, so the editor opens on the
                // existing content.
                FileHelper.Copy(CommonFolderHelper.GetStartupPath("Template.xlsx"), filePath);
                
                // 使用Helper方法处理表格文件初始化
                WidgetDataOperationHelper.InitTableFileFromTableInfo(SelectWidget, filePath);
                
                SelectWidget.OriginalDataSource = filePath;
            }

            // The extension is checked case-insensitively against the editor's Excel extension
            // list; the file must also exist.
            if (string.IsNullOrEmpty(filePath) ||
                !TableEditWindow.Excel.ContainsIgnoreCase(Path.GetExtension(filePath)) || !File.Exists(filePath))
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_MediaNoSupport"),
                    ResultType.Failed);
                return;
            }

            // Captured before the window opens, because the callback runs after the editor saves,
            // when SelectWidget may point to another widget.
            var widget = SelectWidget;
            var editWindow = TableEditWindow.GetInstance(
                Convert.ToInt32(SelectWidgetContainer.Layout.width),
                Convert.ToInt32(SelectWidgetContainer.Layout.height), 
                filePath, (filePath) =>
                {
                    // The editor is not modal, so the panel may show another table by now: it is
                    // pointed back at the edited widget for the rebuild and returned afterwards.
                    var selected = SelectWidget;
                    SelectWidget = widget;
                    // If the editor saved to a different path, the old source file is deleted
                    // before the widget is rebuilt from the new one.
                    if (filePath != SelectWidget.OriginalDataSource && File.Exists(SelectWidget.OriginalDataSource))
                    {
                        FileHelper.TryDeleteFile(SelectWidget.OriginalDataSource);
                    }

                    UpdateWidgetDataByFile(SelectWidget, filePath);
                    SelectWidget = selected;
                });

            // Passes the JT flag on so the editor matches the program type.
            editWindow.IsJt = this.IsJt;
            editWindow.Show();
        }

        public ICommand InportBtnCommand { get; set; }

        /// <summary>
        /// Importing replaces the widget's table from a chosen file, after the same size and
        /// metadata checks as editing, and is flagged as an import.
        /// </summary>
        public void OnInportBtnCommand(object obj)
        {
            if (SelectWidget == null)
                return;

            var openFileDialog = new CommonOpenFileDialog
            {
                AllowNonFileSystemItems = true,
                IsFolderPicker = false,
                Multiselect = false,
                Title = ResourceDictionaryManager.GetResource("PleaseSelectFiles", "Please select files")
            };
            var types = new List<string>() { ".xlsx" };
            openFileDialog.Filters.Add(new CommonFileDialogFilter("Files", string.Join(";", types.ConvertAll(x=>"*."+x))));
            var result = openFileDialog.ShowDialog();
            if (result != CommonFileDialogResult.Ok)
                return;

            var filePath = openFileDialog.FileName;
            var fileExtendName = Path.GetExtension(filePath);
            // List.Contains compares exactly, so only the lowercase ".xlsx" extension passes.
            if (!types.Contains(fileExtendName))
            {
                // Dispatcher.Invoke runs the message synchronously on the UI thread before
                // returning.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Program_MediaNoSupport"), ResultType.Failed);
                });
                return;
            }

            if (!File.Exists(filePath))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Program_MediaNoSupport"), ResultType.Failed);
                });
                return;
            }

            UpdateWidgetDataByFile(SelectWidget, filePath, isImport: true);
        }

        /// <summary>
        /// Rejects files above MaxImportCells cells, then builds new metadata from the file and, if
        /// that succeeds, keeps the panel's display style, assigns the metadata and reloads the
        /// panel. Any exception is logged and reported as a generic failure. Failures before the
        /// assignment leave the widget's metadata unchanged.
        /// </summary>
        private void UpdateWidgetDataByFile(WidgetData widgetData, string filePath, bool isImport = false)
        {
            try
            {
                // 计算表格单元格规模，超过上限则拦截导入/打开
                if (!WidgetDataOperationHelper.IsTableSizeWithinLimit(filePath, MaxImportCells, out var rows, out var cols))
                {
                    NLogHelper.LogWarn(LogModuleType.Business,
                        $"导入表格被拦截，表格内容过大。file={filePath}, rows={rows}, cols={cols}, maxCells={MaxImportCells}");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_TableSizeExceeded"), ResultType.Failed);
                    return;
                }
                
                // 使用Helper方法处理表格文件数据初始化
                var widgetDataResult = WidgetDataOperationHelper.InitTableWidgetDataByFilePath(
                    widgetData, filePath, isImport);
                
                var metadata = widgetDataResult?.GetMetadata<TableInfo>();
                if (metadata == null)
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Program_MediaOpenError"), ResultType.Failed);
                    return;
                }
                
                // 保留动画设置
                if (TabMediaInfoData != null)
                {
                    // Copies the current display style over the new metadata, so replacing the
                    // table keeps the animation and scroll settings already chosen.
                    metadata.Content.DisplayStyle = TabMediaInfoData.Content.DisplayStyle;
                }
                
                widgetData.Metadata = metadata;
                // Reloading rebinds the panel to the new metadata instance, since initTabMediaInfo
                // finds it is a TableInfo, and refreshes the preview.
                this.OnSetWidgetData(widgetData);
                SaveWidgetData();
            }
            catch (Exception e)
            {
                NLogHelper.LogError($"import table {filePath} error", e);
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Control_LoadCouldFailedTip"), ResultType.Failed);
            }
        }

        /// <summary>
        /// Every metadata change reaches the preview through here.
        /// </summary>
        private void SetPreview()
        {
            OnUpdatePreviewDataSource(TabMediaInfoData);
        }
        /// <summary>
        /// Virtual, so a derived panel can redirect preview updates. It does nothing when no
        /// TableWidgetPreview was found.
        /// </summary>
        protected virtual void OnUpdatePreviewDataSource(TableInfo tabMediaInfoData)
        {
            previewWidget?.SetSource(tabMediaInfoData);
        }
    }
}
