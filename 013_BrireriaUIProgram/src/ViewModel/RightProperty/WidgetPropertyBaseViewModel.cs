/*
 * Holds the base types for the right-hand property panels. WidgetPropertyBaseViewModel keeps the
 * selected widget: assigning SelectWidget calls OnSetWidgetData so a subclass can load values, and
 * edits are saved through the single callback registered with ResisterSaveCallBack.
 * TextAttributesBaseViewModel forwards changes of the edited TextProperty's Font to
 * PropertyChangedAction. AnalogClockPropertBaseViewModel adds clock metadata, time-zone lookup and
 * colour parsing. TextPropertyBaseViewModel maps animation, scroll type and alignment onto the
 * widget. Its setters save only when a value really changes, while its loader writes the backing
 * fields directly, so selecting a widget never saves anything.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel.AnalogClockMedia;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.UI.Program.qt.widgets;

namespace Brireria.UI.Program.ViewModel
{
    /// <summary>
    /// 右侧属性面板的基类：持有当前选中的组件及其容器，属性修改经 SaveWidgetData 交给编辑页保存。
    /// </summary>
    public abstract class WidgetPropertyBaseViewModel : ViewModelBase
    {
        private WidgetData? _selectWidget;
        private WidgetContainerData? _selectWidgetContainer;
        private string _widgetOrderName = string.Empty;
        private bool _isJt;
        private bool _isSupportAspectRatioLock;
        /// <summary>
        /// Both flags start true; subclasses set them from display style and device support.
        /// </summary>
        private bool _isDurationVisible = true;
        private bool _isDurationEnabled = true;
        private Action? _saveCallBack;

        /// <summary>
        /// 当前选中的组件；赋值时调用 OnSetWidgetData 让子类载入组件的属性
        /// </summary>
        public WidgetData? SelectWidget
        {
            get => _selectWidget;
            set
            {
                // There is no equality check, so assigning the same widget again reloads it and
                // raises the change. OnSetWidgetData runs before the notification, so bindings
                // read values the subclass has already loaded.
                _selectWidget = value;
                OnSetWidgetData(value);
                RaisePropertyChanged();
            }
        }

        public WidgetContainerData? SelectWidgetContainer
        {
            get => _selectWidgetContainer;
            set => SetProperty(ref _selectWidgetContainer, value);
        }

        /// <summary>面板标题，如“图片 3”</summary>
        public string WidgetOrderName
        {
            get => _widgetOrderName;
            set => SetProperty(ref _widgetOrderName, value);
        }

        public bool IsJt
        {
            get => _isJt;
            set => SetProperty(ref _isJt, value);
        }

        /// <summary>设备是否支持锁定宽高比</summary>
        public bool IsSupportAspectRatioLock
        {
            get => _isSupportAspectRatioLock;
            set => SetProperty(ref _isSupportAspectRatioLock, value);
        }

        /// <summary>播放时长是否显示 / 可编辑（子类按显示方式与设备能力改写）</summary>
        public bool IsDurationVisible
        {
            get => _isDurationVisible;
            set => SetProperty(ref _isDurationVisible, value);
        }

        public bool IsDurationEnabled
        {
            get => _isDurationEnabled;
            set => SetProperty(ref _isDurationEnabled, value);
        }

        /// <summary>
        /// Stays null until OnSetDeviceModel is called.
        /// </summary>
        public DeviceModel? DeviceModel { get; private set; }

        /// <summary>属性变化后需要重新做节目检查时调用</summary>
        public Action? ProgramCheckAction { get; set; }

        /// <summary>组件播放时长变化；参数为是否需要重新计算页面时长</summary>
        public Action<bool>? OnWidgetDurationChangedCallback { get; set; }

        public void ResisterSaveCallBack(Action saveCallBack)
        {
            // Only one callback is kept; registering again replaces the earlier one.
            _saveCallBack = saveCallBack;
        }

        public virtual void OnSetDeviceModel(DeviceModel? deviceModel)
        {
            DeviceModel = deviceModel;
        }

        /// <summary>
        /// Does nothing by default; subclasses load their own fields here. It receives null when
        /// the selection is cleared.
        /// </summary>
        protected virtual void OnSetWidgetData(WidgetData? widgetData)
        {
        }

        public virtual void OnWidgetDoubleClick()
        {
        }

        protected void SaveWidgetData()
        {
            // Does nothing when no save callback has been registered.
            _saveCallBack?.Invoke();
        }

        /// <summary>
        /// 保存后通知编辑页组件时长已变，由其按需重新计算所在页面的播放时长
        /// </summary>
        protected void SaveWidgetDataWithDurationRecalculate(bool recalculate = true)
        {
            // The save callback runs first, then the duration callback with the recalculate flag,
            // which defaults to true.
            SaveWidgetData();
            OnWidgetDurationChangedCallback?.Invoke(recalculate);
        }

        /// <summary>组件在页面中的序号（层级）</summary>
        protected int GetWidgetIndex()
        {
            // Returns 0 when nothing is selected, the same value as a widget at ZOrder 0.
            return SelectWidget?.ZOrder ?? 0;
        }
    }

    /// <summary>
    /// 文本类属性（字体、颜色、对齐…）面板基类。
    /// </summary>
    public class TextAttributesBaseViewModel : ViewModelBase
    {
        private TextProperty? _textPropertyInfo;
        private bool _isShowFontColor = true;
        private bool _isShowFontStyle = true;
        private bool _isShowFontSize = true;

        /// <summary>
        /// 正在编辑的文本属性（就地修改）；其字体变化时调用 PropertyChangedAction
        /// </summary>
        public TextProperty? TextPropertyInfo
        {
            get => _textPropertyInfo;
            set
            {
                // The handler is detached from the old Font before the switch, so edits to the
                // previous text no longer fire the action. Assigning the same object again
                // detaches then reattaches it, so the handler is never attached twice.
                if (_textPropertyInfo?.Font != null)
                {
                    _textPropertyInfo.Font.PropertyChanged -= OnFontPropertyChanged;
                }
                _textPropertyInfo = value;
                if (_textPropertyInfo?.Font != null)
                {
                    // The handler is attached to the Font object present now, and only Font
                    // changes are forwarded, not other TextProperty changes.
                    _textPropertyInfo.Font.PropertyChanged += OnFontPropertyChanged;
                }
                RaisePropertyChanged();
            }
        }

        /// <summary>文本属性被修改后的回调</summary>
        public Action? PropertyChangedAction { get; set; }

        public bool IsShowFontColor
        {
            get => _isShowFontColor;
            set => SetProperty(ref _isShowFontColor, value);
        }

        public bool IsShowFontStyle
        {
            get => _isShowFontStyle;
            set => SetProperty(ref _isShowFontStyle, value);
        }

        public bool IsShowFontSize
        {
            get => _isShowFontSize;
            set => SetProperty(ref _isShowFontSize, value);
        }

        private void OnFontPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The sender and property name are ignored; any Font change fires the action.
            PropertyChangedAction?.Invoke();
        }
    }

    /// <summary>
    /// 模拟时钟属性面板基类。
    /// </summary>
    public abstract class AnalogClockPropertBaseViewModel : WidgetPropertyBaseViewModel
    {
        /// <summary>
        /// Starts as an empty AnalogClock, so subclasses can read it before any widget is loaded.
        /// </summary>
        private AnalogClock _analogClockInfo = new AnalogClock();
        private CustomeTimeZone? _selectedTimeZone;

        /// <summary>当前组件的模拟时钟元数据（就地修改后保存）</summary>
        public AnalogClock AnalogClockInfo
        {
            get => _analogClockInfo;
            set => SetProperty(ref _analogClockInfo, value);
        }

        public CustomeTimeZone? SelectedTimeZone
        {
            get => _selectedTimeZone;
            set => SetProperty(ref _selectedTimeZone, value);
        }

        /// <summary>按时区 ID 在系统时区列表中查找；找不到时用列表中的第一项</summary>
        protected CustomeTimeZone? InitTimeZone(string? timeZoneId)
        {
            var list = TimeZoneTool.GetTimeZoneList(TimeZoneTool.DeviceTimeZoneType.System, true);
            // An id that is null or not in the list falls back to the first entry; an empty list
            // gives null.
            return list.FirstOrDefault(r => r.TimeZoneID == timeZoneId) ?? list.FirstOrDefault();
        }

        /// <summary>把选中的时区写入元数据、预览，并保存</summary>
        protected void UpdateTimeZone(AnalogClockWidgetPreview preview)
        {
            // With no time zone selected, nothing is written, sent to the preview or saved.
            if (SelectedTimeZone == null)
            {
                return;
            }
            // The metadata is written first, then the preview, then the save, so the saved data
            // holds the zone the preview shows.
            AnalogClockInfo.TimeZone = SelectedTimeZone.TimeZoneID;
            AnalogClockInfo.Gmt = SelectedTimeZone.Offset;
            preview.SetTimeZone(SelectedTimeZone.TimeZoneID, SelectedTimeZone.Offset);
            SaveWidgetData();
        }

        /// <summary>“#AARRGGBB”/“#RRGGBB” 等颜色文本转画刷；无法解析时返回 false</summary>
        public static bool ConvertStringToSolidColorBrush(string? color, out SolidColorBrush brush)
        {
            try
            {
                // Example: "#FF0000" gives opaque red and returns true, and "#80FF0000" gives red
                // with alpha 0x80. Blank text skips the conversion and fails.
                if (!string.IsNullOrWhiteSpace(color) && ColorConverter.ConvertFromString(color) is Color c)
                {
                    brush = new SolidColorBrush(c);
                    return true;
                }
            }
            catch (FormatException)
            {
            }
            // On failure the brush is transparent, never null, so callers can use it without
            // checking the result.
            brush = new SolidColorBrush(Colors.Transparent);
            return false;
        }
    }
}

namespace Brireria.UI.Program.ViewModel.RightProperty.Text
{
    using System.Collections.ObjectModel;
    using Brireria.Core.Program.Models.Enums;
    using Brireria.Core.Program.Models.JsonModel;

    /// <summary>
    /// 文本组件属性面板基类。
    /// </summary>
    public abstract class TextPropertyBaseViewModel : WidgetPropertyBaseViewModel
    {
        /// <summary>
        /// Empty until a subclass fills it, and OnSetWidgetData matches the widget's animation
        /// against it.
        /// </summary>
        private ObservableCollection<MemberValue> _inAnimationTypeList = new();
        private MemberValue? _selectedAnimationType;
        private int _maxInAnimDuration;
        private ObservableCollection<MemberValue> _scrollTypeList = new();
        private MemberValue? _selectedScrollType;

        /// <summary>进场动画类型</summary>
        public ObservableCollection<MemberValue> InAnimationTypeList
        {
            get => _inAnimationTypeList;
            set => SetProperty(ref _inAnimationTypeList, value);
        }

        /// <summary>选中的进场动画，写入组件的 InAnimation.Type 并保存</summary>
        public MemberValue? SelectedAnimationType
        {
            get => _selectedAnimationType;
            set
            {
                // The widget is written and saved only when the value changed, is not null and the
                // widget has an InAnimation. Otherwise only the field changes.
                if (SetProperty(ref _selectedAnimationType, value) && value != null && SelectWidget?.InAnimation != null)
                {
                    SelectWidget.InAnimation.Type = value.Mvalue;
                    SaveWidgetData();
                }
            }
        }

        /// <summary>进场动画最长时长（ms），写入组件的 InAnimation.Duration 并保存</summary>
        public int MaxInAnimDuration
        {
            get => _maxInAnimDuration;
            set
            {
                // The same rule applies here, without a null check, since the value is an int.
                if (SetProperty(ref _maxInAnimDuration, value) && SelectWidget?.InAnimation != null)
                {
                    SelectWidget.InAnimation.Duration = value;
                    SaveWidgetData();
                }
            }
        }

        /// <summary>滚动方式</summary>
        public ObservableCollection<MemberValue> ScrollTypeList
        {
            get => _scrollTypeList;
            set => SetProperty(ref _scrollTypeList, value);
        }

        /// <summary>选中的滚动方式，写入富文本的 DisplayStyle.ScrollAttributes.Effect.MoveType 并保存（炫彩文字没有此项）</summary>
        public MemberValue? SelectedScrollType
        {
            get => _selectedScrollType;
            set
            {
                // Only rich-text metadata takes a scroll type; for other metadata the selection is
                // stored but not written.
                if (SetProperty(ref _selectedScrollType, value) && value != null && SelectWidget?.Metadata is RichTextInfo)
                {
                    // A missing DisplayStyle is created with Type STATIC, and a missing
                    // ScrollAttributes is created empty. An existing DisplayStyle keeps its type,
                    // and Mvalue is cast to MoveType.
                    UpdateTextInfo(info => ((info.Content.DisplayStyle ??= new() { Type = SwitchingType.STATIC }).ScrollAttributes ??= new())
                        .Effect.MoveType = (MoveType)value.Mvalue);
                }
            }
        }

        /// <summary>打开文本编辑区（由编辑页设置）</summary>
        public Action<TextPropertyBaseViewModel>? EditTextAction { get; set; }

        /// <summary>面板的"编辑文本"按钮：请编辑页打开本组件的文本编辑区</summary>
        public System.Windows.Input.ICommand EditTextCommand => new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(_ => EditTextAction?.Invoke(this));

        /// <summary>当前文本组件的富文本内容</summary>
        public RichTextInfo? TextInfo => SelectWidget?.GetMetadata<RichTextInfo>();

        /// <summary>垂直对齐</summary>
        public VTextAlignment VerticalAliment => TextInfo?.VerTextAlignment ?? default;

        /// <summary>水平对齐（"LEFT"、"CENTER"、"RIGHT"），取第一段</summary>
        public string? HorizontalAliment => TextInfo?.Content.Paragraphs.FirstOrDefault()?.HorizontalAlignment;

        /// <summary>文本编辑区修改垂直对齐</summary>
        public Action<VTextAlignment> VerAction => alignment => UpdateTextInfo(info => info.VerTextAlignment = alignment);

        /// <summary>文本编辑区修改水平对齐（应用到每一段）</summary>
        public Action<string> HorAction => alignment => UpdateTextInfo(info =>
        {
            // Every paragraph gets the same value, so mixed per-paragraph alignments become
            // uniform.
            foreach (var paragraph in info.Content.Paragraphs)
            {
                paragraph.HorizontalAlignment = alignment;
            }
        });

        /// <summary>文本编辑区确认：新的富文本写回组件并保存</summary>
        public Action<RichTextInfo> OnConfirm()
        {
            // The delegate checks SelectWidget when it is called, not when it is created, so a
            // confirm writes to whichever widget is selected at that moment.
            return info =>
            {
                if (SelectWidget == null)
                {
                    return;
                }
                SelectWidget.Metadata = info;
                // Raising TextInfo refreshes bindings that read the new metadata.
                RaisePropertyChanged(nameof(TextInfo));
                SaveWidgetData();
            };
        }

        /// <summary>载入组件的进场动画、时长与滚动方式（只显示，不回写）</summary>
        protected override void OnSetWidgetData(WidgetData? widgetData)
        {
            // No match, or a widget without an InAnimation, gives a null selection.
            _selectedAnimationType = InAnimationTypeList.FirstOrDefault(m => m.Mvalue == widgetData?.InAnimation?.Type);
            // Without an InAnimation the previous duration is kept: a panel showing 500 still
            // shows 500.
            _maxInAnimDuration = (int)(widgetData?.InAnimation?.Duration ?? _maxInAnimDuration);
            var moveType = (widgetData?.Metadata as RichTextInfo)?.Content.DisplayStyle?.ScrollAttributes?.Effect.MoveType;
            // Without scroll attributes, moveType is null and matches no Mvalue, so the selection
            // is null.
            _selectedScrollType = ScrollTypeList.FirstOrDefault(m => m.Mvalue == (int?)moveType);
            // The changes are raised by hand because the setters are bypassed; running them would
            // save while only loading.
            RaisePropertyChanged(nameof(SelectedAnimationType));
            RaisePropertyChanged(nameof(MaxInAnimDuration));
            RaisePropertyChanged(nameof(SelectedScrollType));
        }

        /// <summary>所在区域高度变化（像素）；需要随高度调整的文本面板重写</summary>
        public virtual void OnContainerLayoutHeightPropertyChanged(int height)
        {
        }

        /// <summary>
        /// Reads the current rich text, applies the change, writes it back and saves. With no
        /// widget or no rich-text metadata nothing happens.
        /// </summary>
        private void UpdateTextInfo(Action<RichTextInfo> update)
        {
            var info = TextInfo;
            if (SelectWidget == null || info == null)
            {
                return;
            }
            update(info);
            // Assigning back makes the widget's Metadata the updated object, even if GetMetadata
            // returned a separate instance.
            SelectWidget.Metadata = info;
            SaveWidgetData();
        }
    }
}
