/*
 * Drives the property panel of a real-time environmental-monitoring widget and keeps a
 * RealTimeMediaInfo model, the widget's saved metadata and its RealTimeWidgetPreview in step.
 * OnSetWidgetData loads the widget: it detaches every change handler, reads or deserializes the
 * media info, normalizes its update period, rebuilds the display items and panel selections while
 * IsLoadingTextPropertyInfo is true, then reattaches the handlers. After that, each edit raised by
 * this view model, by MediaInfo or by one of its nested font, scroll or page-switch objects is
 * handled by a matching handler. That handler copies the value to related fields, forwards it to
 * the preview and saves the widget. Whether the play-duration box is editable is computed on
 * demand from the display style and the device last passed to OnSetDeviceModel.
 */
using MediaToolkit;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brireria.Base;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Brireria.UI.Program.View;
using Brireria.Base.Uitls.Models;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Model.Data;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace Brireria.UI.Program.ViewModel.RightProperty.EnvironmentalMonitoring
{
    /// <summary>
    /// Keeps the selected widget's media settings, its preview and its saved data consistent;
    /// SelectWidget and the save methods it calls come from the base view model.
    /// </summary>
    public class RealTimePropertyControlViewModel : WidgetPropertyBaseViewModel
    {
        /// <summary>
        /// 设置设备模型（由上层调用）
        /// </summary>
        private DeviceModel? _deviceModel;
        
        /// <summary>
        /// The capability is only logged here; IsDurationEnabled reads _deviceModel again each time
        /// it is queried, so both duration properties are re-raised to make bound controls ask
        /// again with the new device.
        /// </summary>
        public override void OnSetDeviceModel(DeviceModel? deviceModel)
        {
            base.OnSetDeviceModel(deviceModel);
            _deviceModel = deviceModel;
            
            // 记录设备模型是否支持页面按时长播放
            if (deviceModel != null)
            {
                bool supportsPageDuration = deviceModel.IsSupportPageDuration();
                NLogHelper.LogDebug($"环境监测媒体播放时长控制：设备 {deviceModel.Sn} (产品: {deviceModel.ProductName}) 是否支持页面按时长播放: {supportsPageDuration}");
            }
            else
            {
                NLogHelper.LogDebug("环境监测媒体播放时长控制：设备模型为空，使用默认能力集（不支持页面按时长播放）");
            }
            
            // 强制刷新 IsDurationEnabled 属性，确保第一次进入属性面板时能正确更新
            RaisePropertyChanged(nameof(IsDurationVisible));
            RaisePropertyChanged(nameof(IsDurationEnabled));
        }

        /// <summary>
        /// 重写 IsJt 属性，确保设置时触发 UI 更新
        /// </summary>
        public new bool IsJt
        {
            get => base.IsJt;
            set
            {
                // Declared with new, so this setter runs only when IsJt is reached through this
                // type; code holding a base-typed reference sets the base property and raises no
                // duration notification from here.
                if (base.IsJt != value)
                {
                    base.IsJt = value;
                    // 强制刷新 IsDurationEnabled 属性，确保 UI 能正确更新
                    RaisePropertyChanged(nameof(IsDurationVisible));
                    RaisePropertyChanged(nameof(IsDurationEnabled));
                }
            }
        }

        /// <summary>
        /// Cached preview for the selected widget, filled by SetPreview and used by most handlers;
        /// ModelPropertyChanged and SetDisplayItems look the preview up again into a local variable
        /// instead. JsonIgnore keeps it out of serialized output.
        /// </summary>
        [JsonIgnore]
        public RealTimeWidgetPreview? previewWidget { get; set; }

        private RealTimeMediaInfo? _realTimeMediaInfo;

        public RealTimeMediaInfo? MediaInfo
        {
            get => _realTimeMediaInfo;
            set
            {
                // SetProperty returns true only when the reference really changes, so assigning
                // the same object again does not re-raise the duration properties. The change
                // notification for MediaInfo also reaches ModelPropertyChanged, which has no case
                // for it and therefore saves the widget.
                if (SetProperty(ref _realTimeMediaInfo, value))
                {
                    // 当 MediaInfo 改变时，通知 UI 更新 IsDurationEnabled
                    RaisePropertyChanged(nameof(IsDurationVisible));
                    RaisePropertyChanged(nameof(IsDurationEnabled));
                }
            }
        }

        /// <summary>
        /// 播放时长控件是否可见
        /// </summary>
        public bool IsDurationVisible
        {
            get
            {
                // This text only feeds the log; the getter returns true for every display style,
                // including when MediaInfo is null.
                string sValue = MediaInfo?.IsStatic == true ? "STATIC" : MediaInfo?.IsPageSwitch == true ? "PAGE_SWITCH" : MediaInfo?.IsScroll == true ? "SCROLL" : "UNKNOWN";
                NLogHelper.LogDebug($"环境监测媒体播放时长控制：IsDurationVisible = true (显示样式: {sValue})");
                return true;
            }
        }

        /// <summary>
        /// 播放时长编辑框是否可用
        /// 逻辑：
        /// 1. 静态时：始终允许编辑
        /// 2. 支持按页播放的设备：不允许编辑播放时长（已绑定）
        /// 3. 不支持按页播放的设备：允许编辑播放时长（只有经典和精英需要支持）
        /// </summary>
        public bool IsDurationEnabled
        {
            // Checks run in order: static first, then page switch or scroll, then the fallback.
            // Example: a PAGE_SWITCH widget on a device whose IsSupportPageDuration returns true
            // gives false and the box is disabled; the same widget on a device returning false
            // gives true.
            get
            {
                // 静态时：始终允许编辑
                if (MediaInfo?.IsStatic == true)
                {
                    NLogHelper.LogDebug($"环境监测媒体播放时长控制：IsDurationEnabled = true (显示样式: STATIC，静态时始终可用)");
                    return true;
                }

                // 页面切换或滚动显示时，根据能力集判断
                if (MediaInfo?.IsPageSwitch == true || MediaInfo?.IsScroll == true)
                {
                    // The capability is read on every call, so a new device takes effect as soon
                    // as the property is raised again.
                    bool supportsPageDuration = _deviceModel.IsSupportPageDuration();
                    bool result = !supportsPageDuration; // 不支持时允许编辑，支持时禁用编辑
                    
                    string deviceSn = _deviceModel != null ? $"设备 {_deviceModel.Sn}" : "设备为空";
                    // Static was already handled above, so the mode is PAGE_SWITCH when that flag
                    // is set and otherwise SCROLL.
                    string switchMode = MediaInfo.IsPageSwitch ? "PAGE_SWITCH" : "SCROLL";
                    string reason = supportsPageDuration 
                        ? $"设备支持页面按时长播放，{switchMode}时禁用播放时长编辑"
                        : $"设备不支持页面按时长播放，{switchMode}时允许编辑播放时长";
                    NLogHelper.LogDebug($"环境监测媒体播放时长控制：IsDurationEnabled = {result} (显示样式: {switchMode}, {deviceSn}, 能力集IsSupportPageDuration: {supportsPageDuration}, 原因: {reason})");
                    return result;
                }

                // 其他情况，默认可用
                NLogHelper.LogDebug($"环境监测媒体播放时长控制：IsDurationEnabled = true (显示样式: UNKNOWN，其他情况默认可用)");
                return true;
            }
        }

        // 字体大小初始化
        private int _fontSize;

        /// <summary>
        /// Its change notification reaches ModelPropertyChanged, which copies the size into the
        /// label, value and unit fonts and the preview only when IsJt is true; otherwise the change
        /// is just saved.
        /// </summary>
        public int FontSize
        {
            get => _fontSize;
            set { SetProperty(ref _fontSize, value); }
        }

        [JsonIgnore] public ItemsControl? DisListControl { get; set; }

        private ObservableCollection<MemberValue>? _animationTypeList;

        /// <summary>
        /// Filled once in the constructor; on load, SelectedAnimationType is picked from it by
        /// matching Mvalue to the stored animation type.
        /// </summary>
        public ObservableCollection<MemberValue>? AnimationTypeList
        {
            get => _animationTypeList;
            set => SetProperty(ref _animationTypeList, value);
        }

        private MemberValue? selectedAnimationType;

        public MemberValue? SelectedAnimationType
        {
            get => selectedAnimationType;
            set
            {
                // SetProperty notifies first, so ModelPropertyChanged writes the animation type
                // before the max-animation flag is changed below. Only the entry whose ResourceKey
                // is AnimationType1 turns the flag off; null or any other entry turns it on.
                SetProperty(ref selectedAnimationType, value);
                if (value != null && value.ResourceKey == "AnimationType1")
                {
                    IsMaxAnimationEnabled = false;
                    return;
                }

                IsMaxAnimationEnabled = true;
            }
        }

        private bool _isMaxAnimationEnabled;

        public bool IsMaxAnimationEnabled
        {
            get => _isMaxAnimationEnabled;
            set
            {
                // The name IsMaxAnimationEnabled has no case in ModelPropertyChanged, so each real
                // change of this flag also saves the widget.
                SetProperty(ref _isMaxAnimationEnabled, value);
            }
        }

        private SolidColorBrush? _selectedBrush;

        public SolidColorBrush? SelectedBrush
        {
            get => _selectedBrush;
            set
            {
                // Assigns and notifies without comparing, so setting the same brush again still
                // recolours all four text parts, updates the preview and saves.
                _selectedBrush = value;
                RaisePropertyChanged(nameof(SelectedBrush));
            }
        }

        private ObservableCollection<EnvironmentDataItem>? _displayItems;

        public ObservableCollection<EnvironmentDataItem>? DisplayItems
        {
            get => _displayItems;
            set
            {
                // Only assigning a new collection is observed; ModelPropertyChanged then rebuilds
                // the regular contents and refreshes the preview. No CollectionChanged handler is
                // attached in this class.
                SetProperty(ref _displayItems, value);
            }
        }

        private TerminalFontInfo? _selectedFont;

        public TerminalFontInfo? SelectedFont
        {
            get => _selectedFont;
            // A non-null selection is copied into MediaInfo.SelectedFontName by
            // ModelPropertyChanged; when MediaInfo raises that change, the font handlers restyle
            // label, value and unit text.
            set { SetProperty(ref _selectedFont, value); }
        }

        private ObservableCollection<TerminalFontInfo>? _terminalFontInfoList;

        public ObservableCollection<TerminalFontInfo>? TerminalFontInfoList
        {
            get => _terminalFontInfoList;
            set { SetProperty(ref _terminalFontInfoList, value); }
        }

        /// <summary>
        /// True while OnSetWidgetData fills the panel; SaveData and TextFontPropertyChangedAction
        /// check it so values written during loading are not saved back.
        /// </summary>
        private bool IsLoadingTextPropertyInfo { get; set; } = false;

        /// <summary>
        /// 文本属性变化处理
        /// </summary>
        private void TextFontPropertyChangedAction()
        {
            // Callback from TextFontDataContext. It does nothing while loading, without a widget
            // or media, or when the registered preview is not a RealTimeWidgetPreview; otherwise
            // it applies the label font's first family name to the preview and to SelectedFontName
            // and saves.
            if (IsLoadingTextPropertyInfo)
                return;
            if (SelectWidget == null || MediaInfo == null)
                return;
            if (PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is not RealTimeWidgetPreview rtWidget)
                return;

            // Relies on the label font's Family list holding at least one name; an empty list
            // would throw here.
            rtWidget.SetFontFamily(MediaInfo.TextInfo.Font.Family[0]);
            MediaInfo.SelectedFontName = MediaInfo.TextInfo.Font.Family[0];
            SaveData(null);
        }

        private TextAttributesBaseViewModel? _textFontDataContext;

        /// <summary>
        /// Sub view model of the shared text-attribute panel, created in the constructor with
        /// TextFontPropertyChangedAction as its change callback.
        /// </summary>
        public TextAttributesBaseViewModel? TextFontDataContext
        {
            get { return _textFontDataContext; }
            set { SetProperty(ref _textFontDataContext, value); }
        }

        private void UpdateTextInfo()
        {
            if (MediaInfo == null)
                return;

            // Points the text panel at the label TextInfo and hides its colour, style and size
            // controls, leaving those to SelectedBrush, the bold and italic flags and FontSize in
            // this view model.
            TextFontDataContext!.TextPropertyInfo = MediaInfo.TextInfo;
            TextFontDataContext.IsShowFontColor = false;
            TextFontDataContext.IsShowFontStyle = false;
            TextFontDataContext.IsShowFontSize = false;
            // During OnSetWidgetData ModelPropertyChanged is detached, so this assignment only
            // refreshes the panel and does not write sizes back or save.
            FontSize = MediaInfo.TextInfo.Font.Size;
        }
        // 播放效果设置GroupName属性
        public string GroupName1 { get; set; } = Guid.NewGuid().ToString();

        // 显示样式设置GroupName属性
        public string GroupName2 { get; set; } = Guid.NewGuid().ToString();
        
        // 文本方向设置GroupName属性
        public new string GroupName3 { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// SelectWidget is read here as well, so MediaInfo and the preview are only taken from it
        /// if the base already holds a widget; OnSetWidgetData reloads both whenever a widget is
        /// set.
        /// </summary>
        public RealTimePropertyControlViewModel()
        {
            _textFontDataContext = new TextAttributesBaseViewModel
            {
                PropertyChangedAction = TextFontPropertyChangedAction
            };
            
            AnimationTypeList = new ObservableCollection<MemberValue>(new MemberValue().GetAnimationTypeList());
            // Subscribed before MediaInfo is assigned, so a non-null MediaInfo taken here also
            // passes through ModelPropertyChanged and triggers a save.
            PropertyChanged += ModelPropertyChanged;
            MediaInfo = (SelectWidget?.Metadata as RealTimeMediaInfo)!;
            SetPreview();
  
            // Starting folder for the font picker; each successful pick moves it to the folder of
            // the chosen file.
            _lastSelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            TerminalFontInfoList = new ObservableCollection<TerminalFontInfo>(CustomFontManager.Instance.DefaultFontInfoList);
            SelectFontCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnSelectFontCommand, o => true);
        }
        private string _lastSelectedPath;

        public ICommand SelectFontCommand { get; set; }

        /// <summary>
        /// Lets the user pick a .ttf file and registers it through CustomFontManager. A failed
        /// registration shows an error and leaves the list unchanged; a new family name is added to
        /// the dropdown and to the preview renderer, while a name already listed is not added
        /// again. Cancelling the dialog does nothing.
        /// </summary>
        public void OnSelectFontCommand(object obj)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "(*.ttf)|*.ttf";
            openFileDialog.InitialDirectory = _lastSelectedPath;
            if (openFileDialog.ShowDialog() == true)
            {
                string fontPath = openFileDialog.FileName;
                _lastSelectedPath = Path.GetDirectoryName(fontPath);
                var fontFamily = CustomFontManager.AddFontToSystem(fontPath);
                if (fontFamily == null)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("FontAddFail"), ResultType.Error);
                    return;
                }

                var fontInfo = new TerminalFontInfo()
                {
                    FontPath = fontPath,
                    FontFamilyName = fontFamily.Name
                };

                // string.Equals here is ordinal and case-sensitive, so two names differing only in
                // letter case are treated as different families.
                if (!TerminalFontInfoList.ToList().Exists(r => r.FontFamilyName.Equals(fontInfo.FontFamilyName)))
                {
                    TerminalFontInfoList.Add(fontInfo);
                    RtPreviewDll.AddSystemFont(fontInfo.FontPath, fontInfo.FontFamilyName);
                }
            }
        }
      
        /// <summary>
        /// Refreshes the cached previewWidget; when no RealTimeWidgetPreview is registered for the
        /// widget, the earlier cached value is kept.
        /// </summary>
        private void SetPreview()
        {
            if (SelectWidget != null)
            {
                if (PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is RealTimeWidgetPreview rtWidget)
                    previewWidget = rtWidget;
            }
        }

        /// <summary>
        /// Loads a newly selected widget into the panel. Handlers are detached first so that
        /// replacing MediaInfo and rewriting its fields does not echo back as saves or preview
        /// calls; they are attached again at the end, after every value is in place.
        /// </summary>
        protected override void OnSetWidgetData(WidgetData? widgetData)
        {
            if (widgetData == null)
                return;
            widgetData.PropertyChanged -= SelectWidgetPropertyChanged;
            PropertyChanged -= ModelPropertyChanged;

            IsLoadingTextPropertyInfo = true;
            // The order name is built from a localized format string filled with the widget's
            // ZOrder.
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_realtime"), widgetData.ZOrder);
            if (SelectWidget == null || SelectWidget.Metadata == null)
                return;
            // 读取原始 JSON updatePeriod（反序列化前）用于判断是否需要归一化
            long? originalRawPeriodForMigrate = TryGetRawUpdatePeriod(SelectWidget.Metadata);

            // Cleared first so the following assignment always counts as a change for SetProperty
            // and re-raises the duration properties, even when the same object is loaded again.
            MediaInfo = null;
            // Metadata may already be a RealTimeMediaInfo; otherwise its ToString text is parsed
            // as JSON, and a null result ends loading.
            var mediaInfo = SelectWidget.Metadata as RealTimeMediaInfo;
            if (mediaInfo != null)
            {
                MediaInfo = mediaInfo;
            }
            else
            {
                MediaInfo = iJsonConvert.DeserializeObject<RealTimeMediaInfo>(SelectWidget.Metadata.ToString());
            }
            if (MediaInfo == null)
                return;

            // 实时环境组件历史数据迁移：反序列化后 UpdatePeriod 可能被脏数据夹成正确值，重新判断并归一化
            long periodToMigrate = originalRawPeriodForMigrate ?? MediaInfo.UpdatePeriod;
            // Example: if the raw JSON held updatePeriod 5, that 5 rather than the deserialized
            // value is passed to NormalizeUpdatePeriod; if the result differs from 5, the new
            // value is stored and the widget is saved at once.
            long migratedPeriod = RealTimeMediaInfo.NormalizeUpdatePeriod(periodToMigrate);
            MediaInfo.UpdatePeriod = migratedPeriod;
            if (migratedPeriod != periodToMigrate)
            {
                NLogHelper.LogInfo($"实时环境组件历史数据迁移：UpdatePeriod {periodToMigrate}ms -> {migratedPeriod}ms，已触发保存。");
                // Saves directly instead of through SaveData, which would skip because
                // IsLoadingTextPropertyInfo is already true at this point.
                SaveWidgetData();
            }

            // Removing each handler from this same object before adding it below keeps one
            // subscription per handler even when this object was loaded before.
            MediaInfo.PropertyChanged -= RealTimeMediaInfo_PropertyChanged;
            MediaInfo.TextInfo!.Font.PropertyChanged -= MediaInfoTextInfoFont_PropertyChanged;
            MediaInfo.ValueTextInfo!.Font.PropertyChanged -= MediaInfoValueTextInfo_PropertyChanged;
            MediaInfo.UnitTextInfo!.Font.PropertyChanged -= MediaInfoUnitTextInfo_PropertyChanged;
            MediaInfo.DisplayStyle!.ScrollAttributes.Effect.PropertyChanged -= Effect_PropertyChanged;
            MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.PropertyChanged -= PageSwitchInAnimation_PropertyChanged;
            MediaInfo.DisplayStyle.PageSwitchAttributes.PropertyChanged -= PageSwitchAttributes_PropertyChanged;
            if (MediaInfo.DisItems != null)
            {
                DisplayItems = null;
                ClearItems();
                // Dispatcher.Invoke blocks until the delegate has run on the UI thread, so
                // DisplayItems is filled and its units aligned before the selections below are
                // rebuilt.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DisplayItems = new ObservableCollection<EnvironmentDataItem>(MediaInfo.DisItems.CopyObject()!);
                    // 必须由主线程同步 EnvironmentDataItem.UnitIndex 与 regularContents 单位绑定，
                    // 否则选中单位（如质量转换的“Ton”在 list 中索引 2）时 UnitIndex 仍为旧值 0，
                    // getRegularContents 会保存 items[0].UnitList[0].Show 导致单位和数值错乱
                    SyncDisplayItemUnitsFromRegularContents(DisplayItems, MediaInfo);
                });
            }

            // From here the panel selections are rebuilt from MediaInfo; with ModelPropertyChanged
            // detached these assignments neither save nor touch the preview.
            UpdateTextInfo();
            // FirstOrDefault gives null when the stored font name is not in the list or the list
            // is null, leaving no font selected.
            SelectedFont = TerminalFontInfoList?.FirstOrDefault(r => r.FontFamilyName.Equals(MediaInfo.SelectedFontName));
            // Matched by Mvalue against the stored animation type; no match gives null, and the
            // setter then enables the max-animation option.
            SelectedAnimationType = AnimationTypeList?.FirstOrDefault(r => r.Mvalue == MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Type);
            // Throws ArgumentException when the stored colour is empty or is not 6 or 8 characters
            // after an optional leading '#'.
            SelectedBrush = ConvertHexToSolidColorBrush(MediaInfo.TextInfo.TextColor);
            // Only the flag matching the stored DisplayStyle.Type is set to true; the other two
            // are left as they are. MediaInfo's handler is still detached, so this does not reach
            // SetDisplayStylePreview.
            switch (MediaInfo.DisplayStyle.Type)
            {
                case Core.Program.Models.Enums.SwitchingType.PAGE_SWITCH:
                    MediaInfo.IsPageSwitch = true;
                    break;
                case Core.Program.Models.Enums.SwitchingType.SCROLL:
                    MediaInfo.IsScroll = true;
                    break;
                case Core.Program.Models.Enums.SwitchingType.STATIC:
                    MediaInfo.IsStatic = true;
                    break;
            }
            SetPreview();

            // Reattached only after every value is filled, so the first change that reaches these
            // handlers comes from later edits.
            widgetData.PropertyChanged += SelectWidgetPropertyChanged;
            PropertyChanged += ModelPropertyChanged;
            MediaInfo.PropertyChanged += RealTimeMediaInfo_PropertyChanged;
            MediaInfo.TextInfo.Font.PropertyChanged += MediaInfoTextInfoFont_PropertyChanged;
            MediaInfo.ValueTextInfo!.Font.PropertyChanged += MediaInfoValueTextInfo_PropertyChanged;
            MediaInfo.UnitTextInfo!.Font.PropertyChanged += MediaInfoUnitTextInfo_PropertyChanged;
            MediaInfo.DisplayStyle!.ScrollAttributes.Effect.PropertyChanged += Effect_PropertyChanged;
            MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.PropertyChanged += PageSwitchInAnimation_PropertyChanged;
            MediaInfo.DisplayStyle.PageSwitchAttributes.PropertyChanged += PageSwitchAttributes_PropertyChanged;
            // All four fonts share FontPropertyChanged, which re-runs CalcRTVisible on MediaInfo
            // after any font change.
            MediaInfo.TextInfo.Font.PropertyChangedAction = FontPropertyChanged;
            MediaInfo.ValueTextInfo.Font.PropertyChangedAction = FontPropertyChanged;
            MediaInfo.UnitTextInfo.Font.PropertyChangedAction = FontPropertyChanged;
            MediaInfo.FixedTextInfo.TextInfo.Font.PropertyChangedAction = FontPropertyChanged;
            IsLoadingTextPropertyInfo = false;
            
            // 媒体信息反序列化完成后，刷新播放时长相关属性
            RaisePropertyChanged(nameof(IsDurationVisible));
        }

        /// <summary>
        /// Reacts to changes on the widget data itself. A Duration change is sent to the preview
        /// and saved with the duration-recalculating save; every other property name gets a plain
        /// SaveWidgetData.
        /// </summary>
        private void SelectWidgetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectWidget == null || MediaInfo == null)
                return;

            if (e.PropertyName == "Duration")
            {
                previewWidget?.SetWidgetDuration((int)SelectWidget.Duration);
                // Duration 属性改变时，调用带重算的保存
                SaveWidgetDataWithDurationRecalculate(true);
            }
            else
            {
                SaveWidgetData();
            }
        }

        /// <summary>
        /// Handles this view model's own PropertyChanged. Each case mirrors a panel value into
        /// MediaInfo and the preview; every case that breaks, and every name not listed, ends in
        /// SaveWidgetData, while the cases that return skip the save.
        /// </summary>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MediaInfo == null)
                return;

            // This local hides the previewWidget field for the rest of the method, so the preview
            // is always freshly looked up here.
            RealTimeWidgetPreview? previewWidget = null;
            if (SelectWidget != null)
            {
                if (PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is RealTimeWidgetPreview rtWidget)
                    previewWidget = rtWidget;
            }

            switch (e.PropertyName)
            {
                case nameof(SelectedAnimationType):
                    if (SelectWidget != null && MediaInfo != null)
                    {
                        // A cleared selection stores animation type 0.
                        MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Type = SelectedAnimationType == null ? 0 : SelectedAnimationType.Mvalue;
                        previewWidget?.SetPageSwitchAnimation(MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Type);
                    }
                    break;
                case nameof(SelectedBrush):
                    SetWidgetFontColor();
                    // SolidColorBrush.ToString gives the colour as #AARRGGBB, the same text
                    // SetWidgetFontColor stores.
                    previewWidget?.SetTextColor(SelectedBrush.ToString());
                    break;
                case nameof(DisplayItems):
                    // initRegularContents runs even for a null collection; only then does a null
                    // DisplayItems return without saving. Otherwise the regular layout is built
                    // from the items, DisItems gets its own list via ToList so adding or removing
                    // items in DisplayItems does not change it, and the preview is refreshed.
                    MediaInfo?.initRegularContents(DisplayItems);
                    if (DisplayItems == null)
                        return;
                    MediaInfo.SetRegular(DisplayItems.ToList());
                    MediaInfo.DisItems = DisplayItems?.ToList();
                    SetDisplayItems();
                    break;
                case nameof(SelectedFont):
                    // A null selection leaves SelectedFontName unchanged but still saves.
                    if (SelectedFont != null)
                        MediaInfo.SelectedFontName = SelectedFont.FontFamilyName;
                    break;
                case nameof(FontSize):
                    // Only when IsJt is true does the size reach all three fonts and the preview;
                    // otherwise the new value is just saved.
                    if (IsJt)
                    {
                        MediaInfo.TextInfo.Font.Size = FontSize;
                        MediaInfo.UnitTextInfo.Font.Size = FontSize;
                        MediaInfo.ValueTextInfo.Font.Size = FontSize;
                        previewWidget?.SetValuePixelSize(FontSize);
                        previewWidget?.SetUnitPixelSize(FontSize);
                        previewWidget?.SetLabelPixelSize(FontSize);
                    }
                    break;
                // Selection changes of the widget or its container are not saved from here.
                case nameof(SelectWidgetContainer):
                    return;
                case nameof(SelectWidget):
                    return;
                // The duration properties are raised on every MediaInfo or display-style change;
                // returning keeps those notifications from saving the widget.
                case nameof(IsDurationVisible):
                case nameof(IsDurationEnabled):
                    return;
            }

            SaveWidgetData();
        }

        // 媒体属性修改后的处理
        private void RealTimeMediaInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles changes raised by MediaInfo itself. A few names first update dependent
            // fields; then every name, matched or not, goes through the preview dispatcher and
            // SaveData, which does nothing while loading.
            switch (e.PropertyName)
            {
                case "FontFamily":
                    if (MediaInfo != null)
                    {
                        // The old Family list is emptied and then replaced by a one-element list
                        // holding the WPF FontFamily's Source name.
                        MediaInfo.TextInfo.Font.Family.Clear();
                        MediaInfo.TextInfo.Font.Family = new ObservableCollection<string> { MediaInfo.FontFamily.Source };
                    }
                    else
                    {
                        NLogHelper.LogDebug("MediaInfo is null");
                    }
                    break;
                case nameof(MediaInfo.FixedText):
                    if (MediaInfo != null)
                    {
                        MediaInfo.FixedTextInfo.FixedText = MediaInfo.FixedText;
                        // An empty FixedText collapses the fixed-text area; any non-empty text,
                        // even a single space, shows it.
                        MediaInfo.FixedTextVisibility = MediaInfo.FixedText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        NLogHelper.LogDebug("MediaInfo is null");
                    }
                    break;
                case nameof(MediaInfo.PositionVisibility):
                case nameof(MediaInfo.AltitudeVisibility):
                case nameof(MediaInfo.HumidityVisibility):
                case nameof(MediaInfo.PM25Visibility):
                case nameof(MediaInfo.TempVisibility):
                case nameof(MediaInfo.PM10Visibility):
                case nameof(MediaInfo.NoiseVisibility):
                case nameof(MediaInfo.WDVisibility):
                case nameof(MediaInfo.WSVisibility):
                case nameof(MediaInfo.AirTempVisibility):
                case nameof(MediaInfo.AirPressureVisibility):
                case nameof(MediaInfo.CO2Visibility):
                case nameof(MediaInfo.FixedTextVisibility):
                    // Any visibility toggle rebuilds the regular layout and then recalculates the
                    // visibility state through CalcRTVisible.
                    MediaInfo.SetRegular();
                    MediaInfo.CalcRTVisible();
                    break;
            }

            // Both dispatchers see every name, so a name that matched nothing above can still
            // update the preview and is still saved.
            UC_MediaRealTimeAttributeViewModel_PropertyChanged(sender, e);
            SaveData(null);
        }
        // 媒体属性修改
        private void UC_MediaRealTimeAttributeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps MediaInfo property names to preview calls using the cached previewWidget; when
            // that cache is null the model fields are still updated and only the preview calls are
            // skipped.
            if (MediaInfo == null)
                return;

            switch (e.PropertyName)
            {
                // 界面选项修改后的监听处理进行预览界面效果修改
                //  1.显示样式(静态，滚动，页面切换)
                case nameof(MediaInfo.IsStatic):
                    // Only the flag that became true switches the style; a flag turning false
                    // still re-raises the duration properties, so swapping styles raises them once
                    // per changed flag.
                    if (MediaInfo.IsStatic)
                        SetDisplayStylePreview("STATIC", previewWidget);
                    // 更新播放时长可用状态
                    RaisePropertyChanged(nameof(IsDurationVisible));
                    RaisePropertyChanged(nameof(IsDurationEnabled));
                    break;
                case nameof(MediaInfo.IsScroll):
                    if (MediaInfo.IsScroll)
                        SetDisplayStylePreview("SCROLL", previewWidget);
                    // 更新播放时长可用状态
                    RaisePropertyChanged(nameof(IsDurationVisible));
                    RaisePropertyChanged(nameof(IsDurationEnabled));
                    break;
                case nameof(MediaInfo.IsPageSwitch):
                    if (MediaInfo.IsPageSwitch)
                        SetDisplayStylePreview("PAGE_SWITCH", previewWidget);
                    // 更新播放时长可用状态
                    RaisePropertyChanged(nameof(IsDurationVisible));
                    RaisePropertyChanged(nameof(IsDurationEnabled));
                    break;
                //  2.字体样式(粗体，斜体)
                case nameof(MediaInfo.IsBoldChecked):
                {
                    // SetStyle combines both checkboxes, so turning bold on while italic is on
                    // gives BOLD_ITALIC for all four fonts.
                    var fontStyle = SetStyle();
                    // When the label font raises its Style change,
                    // MediaInfoTextInfoFont_PropertyChanged sets the checkboxes back from this
                    // same style, so both stay consistent.
                    MediaInfo.TextInfo.Font.Style = fontStyle;
                    MediaInfo.ValueTextInfo.Font.Style = fontStyle;
                    MediaInfo.UnitTextInfo.Font.Style = fontStyle;
                    MediaInfo.FixedTextInfo.TextInfo.Font.Style = fontStyle;
                    previewWidget?.SetBold(MediaInfo.IsBoldChecked);
                    break;
                }
                case nameof(MediaInfo.IsItalicChecked):
                {
                    var fontStyle = SetStyle();
                    MediaInfo.TextInfo.Font.Style = fontStyle;
                    MediaInfo.ValueTextInfo.Font.Style = fontStyle;
                    MediaInfo.UnitTextInfo.Font.Style = fontStyle;
                    MediaInfo.FixedTextInfo.TextInfo.Font.Style = fontStyle;
                    previewWidget?.SetItalic(MediaInfo.IsItalicChecked);
                    break;
                }
                case nameof(MediaInfo.UpdatePeriod):
                    // The period is narrowed to int for the preview.
                    previewWidget?.SetUpdateDuration((int)MediaInfo.UpdatePeriod);
                    break;
                //  2.字体选择
                case nameof(MediaInfo.SelectedFontName):
                    // A new font name is applied to label, value and unit fonts; the fixed text
                    // keeps its font until SelectedFixedTextFontName changes.
                    SetFontFamily();
                    SetValueFontFamily();
                    SetUnitFontFamily();
                    // FontFamily here is the one SetFontFamily has just built from
                    // SelectedFontName.
                    previewWidget?.SetFontFamily(MediaInfo.FontFamily.Source);
                    break;
                case "SelectedWidgetFontName":
                    previewWidget?.SetFontFamily(MediaInfo.FontFamily.Source);
                    break;
                case nameof(MediaInfo.SelectedValueFontName):
                    SetValueFontFamily();
                    break;
                case nameof(MediaInfo.SelectedUnitFontName):
                    SetUnitFontFamily();
                    break;
                case nameof(MediaInfo.SelectedFixedTextFontName):
                    SetFixedTextFontFamily();
                    break;
                //  3.字体颜色
                case "SelectedTextColor":
                    // Matched by literal text, so these strings must equal the property names
                    // MediaInfo raises.
                    SetWidgetFontColor2();
                    previewWidget?.SetTextColor(MediaInfo.TextInfo.TextColor);
                    break;
                case "IsWidgetBoldChecked":
                    var fontWeight = MediaInfo.FontWeight;
                    // 判断是否是Bold
                    bool isBold = fontWeight.ToString() == FontWeights.Bold.ToString();
                    previewWidget?.SetBold(isBold);
                    break;
                case "IsWidgetItalicChecked":
                    var widgetFontStyle = MediaInfo.FontStyle;
                    // 判断是否是Italic
                    bool isItalic = widgetFontStyle.ToString() == FontStyles.Oblique.ToString();
                    previewWidget?.SetItalic(isItalic);
                    break;
                case nameof(MediaInfo.IsTextUnderLine):
                    MediaInfo.ValueTextInfo.Font.IsUnderline = MediaInfo.IsTextUnderLine;
                    MediaInfo.UnitTextInfo.Font.IsUnderline = MediaInfo.IsTextUnderLine;
                    MediaInfo.FixedTextInfo.TextInfo.Font.IsUnderline = MediaInfo.IsTextUnderLine;
                    previewWidget?.SetUnderLine(MediaInfo.IsTextUnderLine);
                    break;
                //  5.显示方向-文本排序
                case nameof(MediaInfo.SelectedDisplay):
                    // The selected display's Svalue is used as the style key, so only PAGE_SWITCH,
                    // SCROLL and STATIC change anything; other values reach the empty default.
                    SetDisplayStylePreview(MediaInfo.SelectedDisplay.Svalue, previewWidget);
                    break;
                case nameof(MediaInfo.SpeedLevel):
                    // Level and pixel speeds share the one Effect.Speed field; whichever was
                    // edited last is stored, and SpeedByPixelEnable tells the preview which kind
                    // it is.
                    MediaInfo.DisplayStyle.ScrollAttributes.Effect.Speed = MediaInfo.SpeedLevel;
                    previewWidget?.SetScrollSpeed(MediaInfo.DisplayStyle.ScrollAttributes.Effect.SpeedByPixelEnable, MediaInfo.DisplayStyle.ScrollAttributes.Effect.Speed);
                    break;
                case nameof(MediaInfo.SpeedPx):
                    MediaInfo.DisplayStyle.ScrollAttributes.Effect.Speed = MediaInfo.SpeedPx;
                    previewWidget?.SetScrollSpeed(MediaInfo.DisplayStyle.ScrollAttributes.Effect.SpeedByPixelEnable, MediaInfo.DisplayStyle.ScrollAttributes.Effect.Speed);
                    break;
                case nameof(MediaInfo.SelectedStyle):
                    MediaInfo.ConvertStyle();
                    // int.Parse throws FormatException when Svalue is not an integer string.
                    int style = int.Parse(MediaInfo.SelectedStyle.Svalue);
                    previewWidget?.SetAlignStyles(style);
                    break;
                case nameof(MediaInfo.SelectedTempProbeUnit):
                    previewWidget?.SetTemperatureUnit(MediaInfo.SelectedTempProbeUnit.Mvalue);
                    // The regular contents are rebuilt so the readings show the new temperature
                    // unit.
                    previewWidget?.SetRegularContents(MediaInfo.getRegularContents());
                    break;
                case "SelectTempStyle":
                    previewWidget?.SetRegularContents(MediaInfo.getRegularContents());
                    break;
                case "SelectedWindSpeedUnit":
                    previewWidget?.SetRegularContents(MediaInfo.getRegularContents());
                    break;
                case nameof(MediaInfo.TemperatureUnit):
                    previewWidget?.SetRegularContents(MediaInfo.getRegularContents());
                    break;
                case "SelectedPressureUnit":
                    previewWidget?.SetRegularContents(MediaInfo.getRegularContents());
                    break;
                // 页面切换时间变化
                case nameof(MediaInfo.DisplayStyle.PageSwitchAttributes.RemainDuration):
                    // nameof on a member access yields only the last name, so this case matches
                    // the plain text RemainDuration.
                    previewWidget?.SetPageSwitchTime(MediaInfo.DisplayStyle.PageSwitchAttributes.RemainDuration);
                    break;
            }
        }

        /// <summary>
        /// 播放样式设置
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="previewWidget"></param>
        private void SetDisplayStylePreview(string sValue, RealTimeWidgetPreview previewWidget)
        {
            // Stores the chosen style in DisplayStyle.Type and sends the preview that style plus
            // the settings it needs: page time, animation type and animation time for page switch,
            // scroll type and speed for scroll. A null preview leaves only the model updated.
            if (MediaInfo == null)
                return;

            switch (sValue)
            {
                case "PAGE_SWITCH":
                    MediaInfo.DisplayStyle.Type = Core.Program.Models.Enums.SwitchingType.PAGE_SWITCH;
                    previewWidget?.SetDisplayStyle((int)Common.DisplayStyle.DS_PAGE_SWITCH);
                    previewWidget?.SetPageSwitchTime(MediaInfo.DisplayStyle.PageSwitchAttributes.RemainDuration);
                    previewWidget?.SetPageSwitchAnimation(MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Type);
                    previewWidget?.SetPageSwitchAnimationTime((int)MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Duration);
                    break;
                case "SCROLL":
                    MediaInfo.DisplayStyle.Type = Core.Program.Models.Enums.SwitchingType.SCROLL;
                    previewWidget?.SetDisplayStyle((int)Common.DisplayStyle.DS_SCROLL);
                    // 1 selects pixel-based scrolling and 0 level-based, following
                    // SpeedByPixelEnable.
                    int scrollType = MediaInfo.DisplayStyle.ScrollAttributes.Effect.SpeedByPixelEnable ? 1 : 0;
                    previewWidget?.SetScrollType(scrollType);
                    previewWidget?.SetScrollSpeed(MediaInfo.DisplayStyle.ScrollAttributes.Effect.SpeedByPixelEnable, MediaInfo.DisplayStyle.ScrollAttributes.Effect.Speed);
                    break;
                case "STATIC":
                    MediaInfo.DisplayStyle.Type = Core.Program.Models.Enums.SwitchingType.STATIC;
                    previewWidget?.SetDisplayStyle((int)Common.DisplayStyle.DS_STATIC_IMAGE);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 页面切换属性修改
        /// </summary>
        private void PageSwitchAttributes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: setting RemainDuration to 3000 ms while the animation lasts 5000 ms lowers
            // the animation to 3000 ms before saving. Unlike the animation handler, this check
            // runs even when RemainDuration is 0 or negative, so an animation longer than that is
            // cut down to it as well.
            if (MediaInfo == null)
                return;
            switch (e.PropertyName)
            {
                // 每页时长
                case nameof(MediaInfo.DisplayStyle.PageSwitchAttributes.RemainDuration):
                    int remainDuration = MediaInfo.DisplayStyle.PageSwitchAttributes.RemainDuration;
                    previewWidget?.SetPageSwitchTime(remainDuration);
                    // 如果动画时长大于每页时长，自动调整动画时长
                    if (MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Duration > remainDuration)
                    {
                        // When InAnimation raises this change,
                        // PageSwitchInAnimation_PropertyChanged sends the shortened time to the
                        // preview.
                        MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Duration = (long)remainDuration;
                        NLogHelper.LogDebug($"特效时长超过每页时长 {remainDuration}ms，已自动调整为 {remainDuration}ms");
                    }
                    SaveData(null);
                    break;
            }
        }

        /// <summary>
        /// 滚动属性修改
        /// </summary>
        private void Effect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the scroll mode flips, Speed is reloaded from the value kept for that mode, so
            // each mode's last setting returns. Example: with SpeedPx 40 and SpeedLevel 3,
            // enabling pixel mode stores 40, disabling it stores 3.
            if (MediaInfo == null)
                return;
            switch (e.PropertyName)
            {
                case nameof(MediaInfo.DisplayStyle.ScrollAttributes.Effect.SpeedByPixelEnable):
                    previewWidget?.SetScrollType(MediaInfo.DisplayStyle.ScrollAttributes.Effect.SpeedByPixelEnable ? 1 : 0);
                    if (MediaInfo.DisplayStyle.ScrollAttributes.Effect.SpeedByPixelEnable)
                    {
                        MediaInfo.DisplayStyle.ScrollAttributes.Effect.Speed = MediaInfo.SpeedPx;
                        // Raised on this view model with the MediaInfo property's name;
                        // ModelPropertyChanged has no case for it, so the notification ends in a
                        // save.
                        RaisePropertyChanged(nameof(MediaInfo.SpeedPx));
                    }
                    else
                    {
                        MediaInfo.DisplayStyle.ScrollAttributes.Effect.Speed = MediaInfo.SpeedLevel;
                        RaisePropertyChanged(nameof(MediaInfo.SpeedLevel));
                    }
                    break;
            }
        }

        /// <summary>
        /// 校验预览区域字体是否溢出
        /// </summary>
        private void FontPropertyChanged()
        {
            MediaInfo?.CalcRTVisible();
        }

        /// <summary>
        /// Neither flag gives NORMAL, bold only BOLD, italic only ITALIC, both BOLD_ITALIC; a null
        /// MediaInfo gives NORMAL.
        /// </summary>
        private CustomFontStyle SetStyle()
        {
            if (MediaInfo == null)
                return CustomFontStyle.NORMAL;
            CustomFontStyle style;
            if (MediaInfo.IsItalicChecked)
            {
                if (MediaInfo.IsBoldChecked)
                    style = CustomFontStyle.BOLD_ITALIC;
                else
                    style = CustomFontStyle.ITALIC;
            }
            else
            {
                if (MediaInfo.IsBoldChecked)
                    style = CustomFontStyle.BOLD;
                else
                    style = CustomFontStyle.NORMAL;
            }

            return style;
        }

        #region 字体大小跟随标签调整
        /// <summary>
        /// Each size handler forwards only a Size change of its own font to the matching preview
        /// setter; the label font handler below also handles underline and style.
        /// </summary>
        private void MediaInfoUnitTextInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MediaInfo == null)
                return;
            if (e.PropertyName == "Size")
            {
                previewWidget?.SetUnitPixelSize(MediaInfo.UnitTextInfo.Font.Size);
            }
        }

        private void MediaInfoValueTextInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MediaInfo == null)
                return;
            if (e.PropertyName == "Size")
            {
                previewWidget?.SetValuePixelSize(MediaInfo.ValueTextInfo.Font.Size);
            }
        }

        private void MediaInfoTextInfoFont_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MediaInfo == null)
                return;
            if (e.PropertyName == "Size")
            {
                previewWidget?.SetLabelPixelSize(MediaInfo.TextInfo.Font.Size);
            }

            // The label font's underline is copied to value, unit and fixed-text fonts, so
            // toggling it on the text panel applies to the whole widget.
            if (e.PropertyName == "IsUnderline")
            {
                MediaInfo.ValueTextInfo.Font.IsUnderline = MediaInfo.TextInfo.Font.IsUnderline;
                MediaInfo.UnitTextInfo.Font.IsUnderline = MediaInfo.TextInfo.Font.IsUnderline;
                MediaInfo.FixedTextInfo.TextInfo.Font.IsUnderline = MediaInfo.TextInfo.Font.IsUnderline;
                previewWidget?.SetUnderLine(MediaInfo.TextInfo.Font.IsUnderline);
            }

            if (e.PropertyName == "Style")
            {
                // NORMAL turns both off in the preview; BOLD and ITALIC each set only their own
                // preview flag, and BOLD_ITALIC sets both.
                switch (MediaInfo.TextInfo.Font.Style)
                {
                    case Core.Program.Models.Enums.CustomFontStyle.NORMAL:
                        MediaInfo.IsBoldChecked = false;
                        MediaInfo.IsItalicChecked = false;
                        previewWidget?.SetBold(false);
                        previewWidget?.SetItalic(false);
                        break;
                    case Core.Program.Models.Enums.CustomFontStyle.BOLD:
                        MediaInfo.IsBoldChecked = true;
                        MediaInfo.IsItalicChecked = false;
                        previewWidget?.SetBold(true);
                        break;
                    case Core.Program.Models.Enums.CustomFontStyle.ITALIC:
                        MediaInfo.IsBoldChecked = false;
                        MediaInfo.IsItalicChecked = true;
                        previewWidget?.SetItalic(true);
                        break;
                    case Core.Program.Models.Enums.CustomFontStyle.BOLD_ITALIC:
                        MediaInfo.IsBoldChecked = true;
                        MediaInfo.IsItalicChecked = true;
                        previewWidget?.SetBold(true);
                        previewWidget?.SetItalic(true);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// 温度补偿
        /// </summary>
        private void Compensation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reads the compensation of the first regular content as an int and refreshes the
            // readings; RegularContents needs at least one entry when Compensation changes.
            if (MediaInfo == null)
                return;
            if (e.PropertyName == "Compensation")
            {
                int temperature = (int)MediaInfo.RegularContents[0].Compensation;
                previewWidget?.SetTemperatureCompensation(temperature);
                previewWidget?.SetRegularContents(MediaInfo.getRegularContents());
            }
        }

        /// <summary>
        /// 页面切换过渡特效设置值改变
        /// </summary>
        private void PageSwitchInAnimation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MediaInfo == null)
                return;
            // Example: a Duration of 4000 ms with RemainDuration 3000 ms is cut to 3000 ms and the
            // preview receives 3000. A RemainDuration of 0 or below skips the check, so any
            // duration is passed on.
            switch (e.PropertyName)
            {
                case nameof(MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Type):
                    int animationType = MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Type;
                    previewWidget?.SetPageSwitchAnimation(animationType);
                    break;
                case nameof(MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Duration):
                    long animationTime = MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Duration;
                    int remainDuration = MediaInfo.DisplayStyle.PageSwitchAttributes.RemainDuration;
                    // 如果动画时长大于每页时长，自动调整动画时长
                    if (remainDuration > 0 && animationTime > remainDuration)
                    {
                        // If the setter raises the change, this handler runs again; the second
                        // time the duration no longer exceeds RemainDuration, so it stops there.
                        MediaInfo.DisplayStyle.PageSwitchAttributes.InAnimation.Duration = (long)remainDuration;
                        NLogHelper.LogDebug($"特效时长 {animationTime}ms 超过每页时长 {remainDuration}ms，已自动调整为 {remainDuration}ms");
                        animationTime = remainDuration;
                    }
                    previewWidget?.SetPageSwitchAnimationTime((int)animationTime);
                    break;
            }
        }

        #region 媒体属性设置预览工具字体、字号、字颜色

        private void SetFontFamily()
        {
            // The label font's Family list and the WPF FontFamily both come from SelectedFontName,
            // which must be set.
            if (MediaInfo != null)
            {
                MediaInfo.TextInfo.Font.Family.Clear();
                MediaInfo.TextInfo.Font.Family = new ObservableCollection<string> { MediaInfo.SelectedFontName };
                MediaInfo.FontFamily = new FontFamily(MediaInfo.SelectedFontName);
            }
            else
            {
                NLogHelper.LogDebug("SetFontFamily");
            }
        }

        private void SetValueFontFamily()
        {
            if (MediaInfo == null)
                return;
            MediaInfo.ValueTextInfo.Font.Family.Clear();
            MediaInfo.ValueTextInfo.Font.Family = new ObservableCollection<string> { MediaInfo.SelectedFontName };
            MediaInfo.ValueFontFamily = new FontFamily(MediaInfo.SelectedFontName);
        }

        private void SetUnitFontFamily()
        {
            if (MediaInfo == null)
                return;
            MediaInfo.UnitTextInfo.Font.Family.Clear();
            MediaInfo.UnitTextInfo.Font.Family = new ObservableCollection<string> { MediaInfo.SelectedFontName };
            MediaInfo.UnitFontFamily = new FontFamily(MediaInfo.SelectedFontName);
        }

        private void SetFixedTextFontFamily()
        {
            if (MediaInfo == null)
                return;
            // Unlike the other three, the fixed text takes its name from
            // MediaInfo.FontFamily.Source, so it follows the label font rather than reading
            // SelectedFontName.
            MediaInfo.FixedTextInfo.TextInfo.Font.Family.Clear();
            MediaInfo.FixedTextInfo.TextInfo.Font.Family = new ObservableCollection<string> { MediaInfo.FontFamily.Source };
            MediaInfo.FixedTextFontFamily = new FontFamily(MediaInfo.FontFamily.Source);
        }

        /// <summary>
        /// 统一标签、数值、单位字颜色
        /// </summary>
        private void SetWidgetFontColor2()
        {
            if (MediaInfo == null)
                return;
            MediaInfo.ValueTextInfo.TextColor = MediaInfo.TextInfo.TextColor;
            MediaInfo.UnitTextInfo.TextColor = MediaInfo.TextInfo.TextColor;
            MediaInfo.FixedTextInfo.TextInfo.TextColor = MediaInfo.TextInfo.TextColor;
        }

        /// <summary>
        /// Looks up the preview afresh and sends it the regular layout first, then the regular
        /// contents built from it.
        /// </summary>
        private void SetDisplayItems()
        {
            RealTimeWidgetPreview? previewWidget = null;
            if (SelectWidget != null)
            {
                if (PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is RealTimeWidgetPreview rtWidget)
                    previewWidget = rtWidget;
            }

            if (MediaInfo == null)
                return;

            previewWidget?.SetRegular(MediaInfo.Regular);
            previewWidget?.SetRegularContents(MediaInfo.getRegularContents());
        }

        private void SetWidgetFontColor()
        {
            if (MediaInfo == null)
                return;
            // Example: an opaque red brush gives #FFFF0000, which is stored in all four TextColor
            // fields.
            MediaInfo.TextInfo.TextColor = SelectedBrush.ToString();
            MediaInfo.ValueTextInfo.TextColor = SelectedBrush.ToString();
            MediaInfo.UnitTextInfo.TextColor = SelectedBrush.ToString();
            MediaInfo.FixedTextInfo.TextInfo.TextColor = SelectedBrush.ToString();
        }
        #endregion

        #region 媒体属性设置-playerList

        /// <summary>
        ///     将字符串形式的十六进制颜色转换为System.Windows.Media.SolidColorBrush对象
        /// </summary>
        /// <param name="hexColor">十六进制颜色字符串，如#RRGGBB或#AARRGGBB，其中#可以省略</param>
        /// <returns>返回一个新的SolidColorBrush对象</returns>
        /// <exception cref="ArgumentException">如果输入的颜色字符串格式不正确，则抛出异常</exception>
        public static SolidColorBrush ConvertHexToSolidColorBrush(string hexColor)
        {
            // Example: #80FF0000 loses its '#', has 8 digits and parses to alpha 0x80, red 0xFF,
            // green 0 and blue 0; FF0000 gets the default alpha 0xFF.
            if (string.IsNullOrEmpty(hexColor))
            {
                throw new ArgumentException("输入的十六进制颜色字符串不能为空。");
            }

            // 去掉可能存在的前缀#
            if (hexColor.StartsWith("#"))
            {
                hexColor = hexColor.Substring(1);
            }

            // 判断字符串长度以支持RRGGBB和AARRGGBB格式
            if (hexColor.Length != 6 && hexColor.Length != 8)
            {
                throw new ArgumentException("输入的十六进制颜色字符串格式不正确，应为 #RRGGBB 或 #AARRGGBB。");
            }

            // 默认alpha值为FF (完全不透明)
            byte alpha = 0xFF;
            byte red, green, blue;

            // 根据格式提取RGB分量，并处理alpha分量（如果有的话）
            if (hexColor.Length == 6)
            {
                // Characters that are not hex digits pass the length check and make byte.Parse
                // throw FormatException.
                red = byte.Parse(hexColor.Substring(0, 2), NumberStyles.HexNumber);
                green = byte.Parse(hexColor.Substring(2, 2), NumberStyles.HexNumber);
                blue = byte.Parse(hexColor.Substring(4, 2), NumberStyles.HexNumber);
            }
            else // 长度为8位，包含alpha分量
            {
                alpha = byte.Parse(hexColor.Substring(0, 2), NumberStyles.HexNumber);
                red = byte.Parse(hexColor.Substring(2, 2), NumberStyles.HexNumber);
                green = byte.Parse(hexColor.Substring(4, 2), NumberStyles.HexNumber);
                blue = byte.Parse(hexColor.Substring(6, 2), NumberStyles.HexNumber);
            }

            // 创建并返回新的SolidColorBrush对象
            return new SolidColorBrush(Color.FromArgb(alpha, red, green, blue));
        }

        public ICommand SetDisplayListCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_setDisplayList == null)
                {
                    _setDisplayList =
                        new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(SetDisplayList);
                }

                return _setDisplayList;
            }
        }

        private ICommand _setDisplayList;

        private void SetDisplayList(object obj)
        {
            // With no MediaInfo the editor receives null items; otherwise the result of CopyObject
            // is passed, after its units are aligned with the regular contents.
            var items = MediaInfo == null ? null : DisplayItems.CopyObject();
            // 打开编辑前兜底对齐：确保下拉列表当前显示的单位与 regularContents.Unit 一致，避免后续覆盖
            if (MediaInfo != null && items != null)
                SyncDisplayItemUnitsFromRegularContents(items, MediaInfo);
            var view = new EnvironMentEdit(items, MediaTypeEnum.RT_MEDIA, false, IsJt);
            if (view.DataContext is not EnviromentDataViewModel vm)
                return;

            // Only flag 1 replaces DisplayItems; flag 0 and any other value leave the panel as it
            // was.
            vm.SetListAction = ((flag, items) =>
            {
                if (flag == 0)
                    return;
                if (flag == 1)
                {
                    // DisplayItems goes through null so the final assignment always counts as a
                    // change and ModelPropertyChanged rebuilds the regular contents; the null step
                    // only runs initRegularContents and returns without saving.
                    ClearItems();
                    DisplayItems = null;
                    DisplayItems = items.CopyObject()!;
                }
            });
            // ShowDialog blocks until the editor closes, so the save below runs after any update
            // made by SetListAction.
            view.ShowDialog();
            SaveData(null);
        }

        public void ClearItems()
        {
        }
        
        #endregion
        #region 保存和属性修改头部代码
        public ICommand DataChangedCommand
        {
            get
            {
                // Created on first access; the command runs SaveData with its parameter, which
                // SaveData ignores.
                if (_dataChangedCommand == null)
                {
                    _dataChangedCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(SaveData);
                }
                return _dataChangedCommand;
            }
        }

        private ICommand _dataChangedCommand;

        /// <summary>
        /// Skipped while loading or without a widget or media. Putting MediaInfo back into Metadata
        /// before saving means the edited model is stored even if the widget was loaded from JSON
        /// text.
        /// </summary>
        private void SaveData(object obj)
        {
            if (IsLoadingTextPropertyInfo) return;
            if (SelectWidget == null || MediaInfo == null)
                return;
            SelectWidget.Metadata = MediaInfo;
            SaveWidgetData();
        }

        /// <summary>
        /// 将 displayItems 中每个 EnvironmentDataItem 的 UnitIndex 与 mediaInfo.RegularContents 中
        /// 同 Key 的某个 RegularContent.Unit 对齐：若下拉列表切换到了对应单位（如环境监测里的"Ton"为索引2），
        /// 让预览/保存/读取时的 getSelectedUnit().Show 返回正确的单位而不是第一个。
        /// getRegularContents 会用 items[0].UnitList[0].Show 覆盖 regularContents[0].Unit，必须事先对齐。
        /// </summary>
        private static void SyncDisplayItemUnitsFromRegularContents(
            ObservableCollection<EnvironmentDataItem> displayItems,
            RealTimeMediaInfo mediaInfo)
        {
            // Example: with UnitList kg, g, Ton and a regular content of the same Key whose Unit
            // is ' ton ', trimming and case-insensitive matching give UnitIndex 2. Only the first
            // content with that Key is used; items without a list unit, with an empty list, or
            // with no matching unit keep their index.
            if (displayItems == null || mediaInfo.RegularContents == null) return;
            foreach (var item in displayItems)
            {
                if (!item.IsListUnit || item.UnitList == null || item.UnitList.Count == 0) continue;
                var regular = mediaInfo.RegularContents.FirstOrDefault(x => x.Key == item.Key);
                if (regular == null || string.IsNullOrWhiteSpace(regular.Unit)) continue;
                string regularUnit = regular.Unit.Trim();
                int idx = item.UnitList.FindIndex(x => string.Equals(x?.Trim(), regularUnit, StringComparison.OrdinalIgnoreCase));
                if (idx >= 0) item.UnitIndex = idx;
            }
        }

        /// <summary>
        /// 读取反序列化原始 RealTimeMediaInfo 中的 updatePeriod（反序列化前）
        /// </summary>
        private static long? TryGetRawUpdatePeriod(object metadata)
        {
            // A string is parsed as JSON and any other object is converted with JToken.FromObject,
            // so a value is found only under the key updatePeriod. A missing key gives null, and
            // any parse or conversion error is caught and also gives null, in which case
            // OnSetWidgetData falls back to the deserialized UpdatePeriod.
            try
            {
                if (metadata is string metadataJson && !string.IsNullOrWhiteSpace(metadataJson))
                    return Newtonsoft.Json.Linq.JToken.Parse(metadataJson)["updatePeriod"]?.Value<long>();

                return Newtonsoft.Json.Linq.JToken.FromObject(metadata)["updatePeriod"]?.Value<long>();
            }
            catch { return null; }
        }
        #endregion
    }
}
