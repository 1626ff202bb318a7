/*
 * Backs the property panel of a weather widget. It restores a WeatherMediaInfo from the selected
 * widget's metadata and mirrors it into bindable properties: city search, font, scroll type,
 * static or scroll style, one-line mode and display items. Each later edit is pushed to the live
 * SimpleWeatherWidgetPreview and written back into the widget's metadata. OnSetWidgetData must run
 * first: it detaches the change handlers, sets IsLoadingTextPropertyInfo so saves are skipped
 * while values are restored, fills the properties, then reattaches handlers on the widget, on this
 * view model and on MediaInfo, its Effects and its font. City matches arrive from an asynchronous
 * HTTP request whose callback refills CityStringList on the UI dispatcher.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Network.Http;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;
using Brireria.Core.Program.Models.JsonModel.RealTimeMedia;
using Config;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Brireria.UI.Program.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Brireria.UI.Program.ViewModel.RightProperty.Weather
{
    /// <summary>
    /// Uses the inherited SelectWidget, SaveWidgetData, SaveWidgetDataWithDurationRecalculate and
    /// the base IsJt. Every edit path here ends in either SaveData or SaveWidgetData.
    /// </summary>
    public class WeatherPropertyControlViewModel : WidgetPropertyBaseViewModel
    {
        #region 字段

        /// <summary>
        /// JsonIgnore keeps the native preview object out of serialization. It is filled by
        /// SetPreview and stays null while no SimpleWeatherWidgetPreview is registered for the
        /// widget's Uuid, so every caller null-checks it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public SimpleWeatherWidgetPreview PreviewWidget { get; set; } = null;

        /// <summary>
        /// The duration flags are re-raised only when SetProperty reports a real change of
        /// reference. Assigning this property attaches no handlers; OnSetWidgetData does that after
        /// restoring.
        /// </summary>
        public WeatherMediaInfo MediaInfo
        {
            get => _realTimeMediaInfo;
            set
            {
                if (SetProperty(ref _realTimeMediaInfo, value, true))
                {
                    RaisePropertyChanged("IsDurationVisible");
                    RaisePropertyChanged("IsDurationEnabled");
                }
            }
        }

        /// <summary>
        /// 复合控件
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public System.Windows.Controls.ItemsControl DisListControl { get; set; }

        /// <summary>
        /// Each instance gets three fresh GUID strings, so no two instances of this view model
        /// share these values.
        /// </summary>
        public string GroupName1 { get; set; } = Guid.NewGuid().ToString();
        public string GroupName2 { get; set; } = Guid.NewGuid().ToString();
        public string GroupName3 { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Backing field of MediaInfo, despite its name.
        /// </summary>
        private WeatherMediaInfo _realTimeMediaInfo = null;

        /// <summary>
        /// A change reaches ModelPropertyChanged, which stores the brush's string form in
        /// TextInfo.TextColor and resends the font to the preview.
        /// </summary>
        private SolidColorBrush _selectedBrush = null;
        public SolidColorBrush SelectedBrush
        {
            get => _selectedBrush;
            set => SetProperty(ref _selectedBrush, value, true);
        }

        /// <summary>
        /// The setter raises a change on every assignment, even of the same reference. Editing
        /// items inside the collection raises nothing here; only replacing the whole collection
        /// makes ModelPropertyChanged rebuild Regular and save.
        /// </summary>
        private ObservableCollection<EnvironmentDataItem> _displayItems = null;
        public ObservableCollection<EnvironmentDataItem> DisplayItems
        {
            get => _displayItems;
            set
            {
                _displayItems = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A non-null selection replaces the font family list in MediaInfo with this single family
        /// name.
        /// </summary>
        private TerminalFontInfo _selectedFont;
        public TerminalFontInfo SelectedFont
        {
            get => _selectedFont;
            set
            {
                SetProperty(ref _selectedFont, value, true);
            }
        }
        /// <summary>
        /// Seeded in the constructor from CustomFontManager's default list. OnSelectFontCommand
        /// appends imported fonts, keeping family names unique.
        /// </summary>
        private ObservableCollection<TerminalFontInfo> _terminalFontInfoList;
        public ObservableCollection<TerminalFontInfo> TerminalFontInfoList
        {
            get => _terminalFontInfoList;
            set => SetProperty(ref _terminalFontInfoList, value, true);
        }   
        /// <summary>
        /// Each entry's Svalue is later parsed with Enum.Parse as a MoveType member name, so every
        /// entry must name one, or the parse throws.
        /// </summary>
        private ObservableCollection<MemberValue> _scrollTypeList = null;
        public ObservableCollection<MemberValue> ScrollTypeList
        {
            get => _scrollTypeList;
            set => SetProperty(ref _scrollTypeList, value, true);
        }

        /// <summary>
        /// Selecting an entry sets Effects.MoveType through ModelPropertyChanged. OnSetWidgetData
        /// leaves it untouched when the stored MoveType is NONE.
        /// </summary>
        private MemberValue _selectedScrollType = null;
        public MemberValue SelectedScrollType
        {
            get => _selectedScrollType;
            set
            {
                SetProperty(ref _selectedScrollType, value, true);
            }
        }

        /// <summary>
        /// Starts at the desktop folder and then follows the folder of the last chosen font file,
        /// so the font dialog reopens there.
        /// </summary>
        private string _lastSelectedPath;
        /// <summary>
        /// Any change except to the empty string starts a new city lookup. A whitespace-only value
        /// still sends a request.
        /// </summary>
        private string _cityName = "";
        /// <summary>
        /// 输入的城市（关键词）
        /// </summary>
        public string CityName
        {
            get => _cityName;
            set => SetProperty(ref _cityName, value, true);
        }
        /// <summary>
        /// Cleared and refilled on the UI thread by OnGetCityListFromhf after each lookup, with no
        /// two entries sharing a CityCode.
        /// </summary>
        private ObservableCollection<SelectedCityItem> _cityStringList = new();
        /// <summary>
        /// 匹配的城市列表
        /// </summary>
        public ObservableCollection<SelectedCityItem> CityStringList
        {
            get => _cityStringList;
            set => SetProperty(ref _cityStringList, value, true);
        }

        /// <summary>
        /// Choosing an item copies its code, source and city name plus the current app language
        /// into MediaInfo.
        /// </summary>
        private SelectedCityItem _selectedCityItem = null;
        public SelectedCityItem SelectedCityItem
        {
            get => _selectedCityItem;
            set => SetProperty(ref _selectedCityItem, value, true);
        } 

        /// <summary>
        /// Starts true. The setter does not clear IsScroll; OnSetWidgetData sets both from
        /// MoveType, with IsScroll as the negation of IsStatic.
        /// </summary>
        private bool _isStatic = true;
        public bool IsStatic
        {
            get => _isStatic;
            set
            {
                // The old value is captured before SetProperty overwrites the field, so the log
                // can show both states.
                var oldValue = _isStatic;
                if (SetProperty(ref _isStatic, value, true))
                {
                    NLogHelper.LogDebug($"天气媒体播放时长控制：显示样式已变更 静态: {oldValue} -> {value}，将更新播放时长显示和可用性状态");
                    RaisePropertyChanged("IsDurationVisible");
                    RaisePropertyChanged("IsDurationEnabled");
                }
            }
        }

        /// <summary>
        /// Changing it also reaches ModelPropertyChanged, which picks a MoveType and resends the
        /// font when it turns true.
        /// </summary>
        private bool _isScroll;
        public bool IsScroll
        {
            get => _isScroll;
            set
            {
                var oldValue = _isScroll;
                if (SetProperty(ref _isScroll, value, true))
                {
                    // 添加日志：属性变更
                    NLogHelper.LogDebug($"天气媒体播放时长控制：显示样式已变更 滚动: {oldValue} -> {value}，将更新播放时长显示和可用性状态");
                    RaisePropertyChanged("IsDurationVisible");
                    RaisePropertyChanged("IsDurationEnabled");
                }
            }
        }

        /// <summary>
        /// 设置设备模型
        /// </summary>
        public override void OnSetDeviceModel(DeviceModel deviceModel)
        {
            base.OnSetDeviceModel(deviceModel);
            _deviceModel = deviceModel;
            
            // 添加日志：设备模型设置
            if (deviceModel != null)
            {
                var isSupport = deviceModel.IsSupportPageDuration();
                NLogHelper.LogDebug($"天气媒体播放时长控制：设备 {deviceModel.Sn} (产品: {deviceModel.ProductName}) 是否支持页面按时长播放: {isSupport}");
            }
            else
            {
                NLogHelper.LogDebug($"天气媒体播放时长控制：设备模型为空，使用默认能力集（不支持页面按时长播放）");
            }
            
            RaisePropertyChanged("IsDurationVisible");
            RaisePropertyChanged("IsDurationEnabled");
        }

        /// <summary>
        /// Null until OnSetDeviceModel has been called.
        /// </summary>
        private DeviceModel _deviceModel = null;

        /// <summary>
        /// 是否是竖屏模式
        /// </summary>
        public new bool IsJt
        {
            get
            {
                return base.IsJt; // 调用父类的值
            }
            set
            {
                if (base.IsJt != value)
                {
                    base.IsJt = value;
                    RaisePropertyChanged("IsDurationVisible");
                    RaisePropertyChanged("IsDurationEnabled");
                }
            }
        }

        /// <summary>
        /// 播放时长编辑控件是否可见
        /// 规则：
        /// 1. 多行情况下：随时可以调整
        /// 2. 单行情况下（静态）：随时可以调整
        /// 3. 单行情况下（滚动）：如果设备支持页面按时长播放，则不可调整
        /// </summary>
        public bool IsDurationVisible
        {
            // Always returns true, whatever the mode. Only the enabled state varies, which is why
            // the IsShowInOneLine setter raises IsDurationEnabled alone. The getter logs on every
            // binding read.
            get
            {
                // 添加日志：显示条件判定过程
                var modeStr = IsShowInOneLine ? "单行" : "多行";
                var styleStr = IsStatic ? "STATIC" : (IsScroll ? "SCROLL" : "UNKNOWN");
                NLogHelper.LogDebug($"天气媒体播放时长控制：IsDurationVisible = true (模式: {modeStr}, 显示样式: {styleStr})");
                
                // 播放时长控件一直显示，只是可用性根据条件变化
                return true;
            }
        }

        /// <summary>
        /// 播放时长编辑控件是否可编辑（可输入或修改）
        /// 规则：
        /// 1. 多行情况下：随时可以调整
        /// 2. 单行情况下（静态）：随时可以调整
        /// 3. 单行情况下（滚动）：如果设备支持页面按时长播放，则不可调整
        /// </summary>
        public bool IsDurationEnabled
        {
            // Cases are checked in order: multi-line, then static, then scroll. For example,
            // one-line plus scroll on a device that supports page duration gives false. The same
            // case on a device without that support gives true, and multi-line gives true on any
            // device.
            get
            {
                // 多行模式下，始终可编辑
                if (!IsShowInOneLine)
                {
                    NLogHelper.LogDebug($"天气媒体播放时长控制：IsDurationEnabled = true (多行模式，始终可用)");
                    return true;
                }

                // 单行模式（静态）下，始终可编辑
                if (IsStatic)
                {
                    NLogHelper.LogDebug($"天气媒体播放时长控制：IsDurationEnabled = true (单行-静态，始终可用)");
                    return true;
                }

                // 单行模式（滚动）下，如果设备支持页面按时长播放，则不可编辑
                if (IsScroll)
                {
                    var isSupport = _deviceModel.IsSupportPageDuration();
                    // The value returned below holds the negation of the capability: a supporting
                    // device disables the editor, and true still means editable.
                    var isDisabled = !isSupport;
                    
                    // 添加日志：单行滚动模式下的启用状态判定
                    var deviceInfo = _deviceModel != null ? $"设备 {_deviceModel.Sn}" : "设备为空";
                    var reason = isSupport ? "设备支持页面按时长播放，滚动时禁用播放时长编辑" : "设备不支持页面按时长播放，滚动时允许编辑播放时长";
                    NLogHelper.LogDebug($"天气媒体播放时长控制：IsDurationEnabled = {isDisabled} (单行-滚动, {deviceInfo}, 能力集IsSupportPageDuration: {isSupport}, 原因: {reason})");
                    
                    return isDisabled;
                }

                // 添加日志：默认情况下的启用状态
                NLogHelper.LogDebug($"天气媒体播放时长控制：IsDurationEnabled = true (其他情况默认可用)");
                
                // Reached only in one-line mode when neither IsStatic nor IsScroll is set.
                return true;
            }
        }

        /// <summary>
        /// 文本-字体等属性 是否在改变来自文本的内容
        /// </summary>
        private bool IsLoadingTextPropertyInfo { get; set; }

        #endregion 字段

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeatherPropertyControlViewModel() : base()
        {
            // Created first because UpdateTextInfo later hands it MediaInfo.TextInfo. Its
            // PropertyChangedAction routes every text-attribute edit to
            // TextFontPropertyChangedAction.
            _textFontDataContext = new TextAttributesBaseViewModel()
            {
                PropertyChangedAction = () =>
                {
                    TextFontPropertyChangedAction();
                }
            };

            // The false argument is passed as given to GetScrollType10; the resulting entries
            // drive SelectedScrollType.
            ScrollTypeList = new ObservableCollection<MemberValue>(new MemberValue().GetScrollType10(false));

            // Finds a preview only if SelectWidget is already set; otherwise PreviewWidget stays
            // null until OnSetWidgetData calls SetPreview again.
            SetPreview();
            _lastSelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            TerminalFontInfoList = new ObservableCollection<TerminalFontInfo>(CustomFontManager.Instance.DefaultFontInfoList);

            // The can-execute lambda always returns true, so the command never disables itself.
            SelectFontCommand = new DelegateCommand<object>(OnSelectFontCommand, (obj) => { return true; });
        }

        /// <summary>
        /// Size and IsUnderline changes only resend the font. A Style change first syncs the bold
        /// and italic checkboxes from the flags. Writing those checkboxes raises
        /// WeatherMediaInfo_PropertyChanged, which rebuilds Style with SetStyle, resends the font
        /// and saves.
        /// </summary>
        private void MediaInfoTextInfoFont_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Size")
            {
                SetFont(PreviewWidget);
            }
            if (e.PropertyName == "IsUnderline")
            {
                SetFont(PreviewWidget);
            }
            if (e.PropertyName == "Style")
            {
                switch (MediaInfo.TextInfo.Font.Style)
                {
                    case CustomFontStyle.NORMAL:
                        MediaInfo.IsBoldChecked = false;
                        MediaInfo.IsItalicChecked = false;
                        break;
                    case CustomFontStyle.BOLD:
                        MediaInfo.IsBoldChecked = true;
                        MediaInfo.IsItalicChecked = false;
                        break;
                    case CustomFontStyle.ITALIC:
                        MediaInfo.IsBoldChecked = false;
                        MediaInfo.IsItalicChecked = true;
                        break;
                    // Matches only the exact combined value; BOLD|ITALIC sets both checkboxes.
                    case CustomFontStyle.BOLD | CustomFontStyle.ITALIC:
                        MediaInfo.IsBoldChecked = true;
                        MediaInfo.IsItalicChecked = true;
                        break;
                    // Any other style value leaves the checkboxes as they were, but the font is
                    // still resent below.
                    default:
                        break;
                }
                SetFont(PreviewWidget);
            }
        }
        /// <summary>
        /// The parameter is the preview widget, not media data. It does nothing when the preview or
        /// MediaInfo is null; otherwise it sends the text styling as serialized FontProperty JSON
        /// and then the whole MediaInfo as display style.
        /// </summary>
        public void SetFont(SimpleWeatherWidgetPreview weatherMediaInfo)
        {
            if (weatherMediaInfo == null || MediaInfo == null)
                return;

            var fontProperty = new FontProperty()
            {
                Font = MediaInfo.TextInfo.Font,
                TextColor = MediaInfo.TextInfo.TextColor,
                LetterSpacing = MediaInfo.TextInfo.LetterSpacing,
                ShadowColor = MediaInfo.TextInfo.ShadowColor,
                ShadowDx = MediaInfo.TextInfo.ShadowDx,
                ShadowDy = MediaInfo.TextInfo.ShadowDy,
                ShadowRadius = MediaInfo.TextInfo.ShadowRadius,
                StrokeEnable = MediaInfo.TextInfo.StrokeEnable,
                StrokeWidth = MediaInfo.TextInfo.StrokeWidth,
                ShadowEnable = MediaInfo.TextInfo.ShadowEnable,
                StrokeColor = MediaInfo.TextInfo.StrokeColor
            };
            var fontJSon = Newtonsoft.Json.JsonConvert.SerializeObject(fontProperty);
            weatherMediaInfo.SetFontStyle(fontJSon);
            weatherMediaInfo.SetDisplayStyle(MediaInfo);
        }

        /// <summary>
        /// Maps each MediaInfo property change to the preview call it needs. Every name, including
        /// ones not listed, ends in SaveData, which itself does nothing while a restore is running.
        /// </summary>
        private void WeatherMediaInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MediaInfo == null)
                return;
            switch (e.PropertyName)
            {
                // The refresh period and either city field all resend the same city JSON, built
                // from the code and area attribute.
                case "RefreshPeriod":
                case "CityNewCode":
                case "CityName":
                    var city = new CityProperty
                    {
                        CityNewCode = MediaInfo.CityNewCode,
                        AreaAttribute = MediaInfo.AreaAttribute
                    };
                    PreviewWidget?.SetCity(Newtonsoft.Json.JsonConvert.SerializeObject(city));
                    break;
                // A change of weather source also resends font and antialiasing, the same as a
                // change of the antialiasing flag itself.
                case "WeatherSource":
                case "TextAntialiasing":
                    SetFontAntialiasing(PreviewWidget);
                    break;
                // The temperature strings are rewritten only once Temperature has a value;
                // UpdateSign also requires CurTemperature.
                case "TemperatureUnit":
                case "IsShowUnit":
                    if (MediaInfo.Temperature == null)
                        break;
                    UpdateSign();
                    break;
                // Both checkbox cases rebuild the style flags from the two checkboxes, so the
                // order in which they are ticked does not matter.
                case "IsBoldChecked":
                    var styleBold = SetStyle();
                    MediaInfo.TextInfo.Font.Style = styleBold;
                    SetFont(PreviewWidget);
                    break;
                case "IsItalicChecked":
                    var styleItalic = SetStyle();
                    MediaInfo.TextInfo.Font.Style = styleItalic;
                    SetFont(PreviewWidget);
                    break;
                // The speed is truncated to int; the level and pixel variants write the same
                // Effects.Speed field.
                case "SpeedLevel":
                    MediaInfo.Effects.Speed = (int)MediaInfo.SpeedLevel;
                    PreviewWidget?.SetDisplayStyle(MediaInfo);
                    break;
                case "SpeedPx":
                    MediaInfo.Effects.Speed = (int)MediaInfo.SpeedPx;
                    PreviewWidget?.SetDisplayStyle(MediaInfo);
                    break;
            }
            SaveData(null);
        }

        /// <summary>
        /// Swaps the degree sign for the current unit's symbol, or the reverse. Example: "25°" with
        /// IsShowUnit true and Celsius becomes "25℃". "77℉" with IsShowUnit false and Fahrenheit
        /// becomes "77°". Only the current unit's symbol is replaced, so a string carrying the
        /// other unit's symbol stays unchanged. Any exception is swallowed.
        /// </summary>
        public void UpdateSign()
        {
            try
            {
                if (MediaInfo.Temperature == null || MediaInfo.CurTemperature == null)
                    return;
                string suffixUnit = "°";
                if (MediaInfo.IsShowUnit)
                {
                    suffixUnit = MediaInfo.TemperatureUnit == TemperatureUnit.Fahrenheit ? "℉" : "℃";
                    MediaInfo.Temperature = MediaInfo.Temperature.Replace("°", suffixUnit);
                    MediaInfo.CurTemperature = MediaInfo.CurTemperature.Replace("°", suffixUnit);
                }
                else
                {
                    suffixUnit = MediaInfo.TemperatureUnit == TemperatureUnit.Fahrenheit ? "℉" : "℃";
                    MediaInfo.Temperature = MediaInfo.Temperature.Replace(suffixUnit, "°");
                    MediaInfo.CurTemperature = MediaInfo.CurTemperature.Replace(suffixUnit, "°");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same payload as SetFont plus SetSharpened with the TextAntialiasing value. It returns
        /// early on a null preview or MediaInfo, so the later null-conditional calls never see
        /// null.
        /// </summary>
        public void SetFontAntialiasing(SimpleWeatherWidgetPreview weatherMediaInfo)
        {
            if (weatherMediaInfo == null || MediaInfo == null)
                return;

            var fontProperty = new FontProperty()
            {
                Font = MediaInfo.TextInfo.Font,
                TextColor = MediaInfo.TextInfo.TextColor,
                LetterSpacing = MediaInfo.TextInfo.LetterSpacing,
                ShadowColor = MediaInfo.TextInfo.ShadowColor,
                ShadowDx = MediaInfo.TextInfo.ShadowDx,
                ShadowDy = MediaInfo.TextInfo.ShadowDy,
                ShadowRadius = MediaInfo.TextInfo.ShadowRadius,
                StrokeEnable = MediaInfo.TextInfo.StrokeEnable,
                StrokeWidth = MediaInfo.TextInfo.StrokeWidth,
                ShadowEnable = MediaInfo.TextInfo.ShadowEnable,
                StrokeColor = MediaInfo.TextInfo.StrokeColor
            };
            var fontJSon = Newtonsoft.Json.JsonConvert.SerializeObject(fontProperty);
            weatherMediaInfo?.SetFontStyle(fontJSon);
            weatherMediaInfo?.SetDisplayStyle(MediaInfo);
            weatherMediaInfo?.SetSharpened(MediaInfo.TextAntialiasing);
        }

        /// <summary>
        /// Inverse of the Style switch in MediaInfoTextInfoFont_PropertyChanged. Bold only gives
        /// BOLD, italic only gives ITALIC, both give BOLD|ITALIC and neither gives NORMAL.
        /// </summary>
        private CustomFontStyle SetStyle()
        {
            CustomFontStyle style;
            if (MediaInfo.IsItalicChecked)
            {
                if (MediaInfo.IsBoldChecked)
                {
                    style = CustomFontStyle.BOLD | CustomFontStyle.ITALIC;
                }
                else
                {
                    style = CustomFontStyle.ITALIC;
                }
            }
            else
            {
                if (MediaInfo.IsBoldChecked)
                {
                    style = CustomFontStyle.BOLD;
                }
                else
                {
                    style = CustomFontStyle.NORMAL;
                }
            }
            return style;
        }

        #region 滚动类型、速度、字体和粗体
        /// <summary>
        /// Any Effects property change recomputes Speed: SpeedPx in pixel-speed mode, otherwise
        /// SpeedLevel. It then updates the preview and calls SaveWidgetData directly, which
        /// bypasses the loading-flag check and the Metadata reassignment done in SaveData.
        /// </summary>
        private void EffectsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MediaInfo == null)
                return;
            if (MediaInfo.Effects.SpeedByPixelEnable)
            { 
                MediaInfo.Effects.Speed = (int)MediaInfo.SpeedPx;
            }
            else
            {
                MediaInfo.Effects.Speed = (int)MediaInfo.SpeedLevel;
            }
            GetPreview()?.SetDisplayStyle(MediaInfo);
            SaveWidgetData();
        }

        #endregion

        #region 选择外部字体
        public ICommand SelectFontCommand { get; set; }

        /// <summary>
        /// 选择外部字体
        /// </summary>
        /// <param name="obj"></param>
        public void OnSelectFontCommand(object obj)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "(*.ttf)|*.ttf";
            openFileDialog.InitialDirectory = _lastSelectedPath;
            if (openFileDialog.ShowDialog() == true)
            {
                string filePath = openFileDialog.FileName;
                _lastSelectedPath = Path.GetDirectoryName(filePath);
                var fontName = CustomFontManager.AddFontToSystem(filePath);
                if (fontName == null)
                {
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("FontAddFail"), Brireria.UI.Common.Enum.ResultType.UnSuccessed);
                    return;
                }
                TerminalFontInfo fontInfo = new TerminalFontInfo() { FontPath = filePath, FontFamilyName = fontName.Name };
                var list = TerminalFontInfoList.ToList();
                if (!list.Exists(r => r.FontFamilyName.Equals(fontInfo.FontFamilyName)))
                {
                    TerminalFontInfoList.Add(fontInfo);
                    RtPreviewDll.AddSystemFont(fontInfo.FontPath, fontInfo.FontFamilyName);
                }
            }
        }
        #endregion

        #region SetPreview
        /// <summary>
        /// 预览
        /// </summary>
        private void SetPreview()
        {
            if (SelectWidget != null && PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is SimpleWeatherWidgetPreview weatherMediaInfo)
            {
                PreviewWidget = weatherMediaInfo;
            }
        }

        /// <summary>
        /// Does a fresh lookup on each call and returns null when none is found. It does not update
        /// PreviewWidget.
        /// </summary>
        private SimpleWeatherWidgetPreview GetPreview()
        {
            SimpleWeatherWidgetPreview simpleWeatherWidgetPreview = null;
            if (SelectWidget != null && PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is SimpleWeatherWidgetPreview weatherMediaInfo)
            {
                simpleWeatherWidgetPreview = weatherMediaInfo;
            }
            return simpleWeatherWidgetPreview;
        }
        #endregion

        protected override void OnSetWidgetData(WidgetData widgetData)
        {
            if (widgetData == null)
                return;
            // Unhooking first keeps the restore assignments below from triggering saves or preview
            // pushes. It also keeps the handlers from stacking when this method runs again for the
            // same widget.
            widgetData.PropertyChanged -= SelectWidgetPropertyChanged;
            PropertyChanged -= ModelPropertyChanged;
            IsLoadingTextPropertyInfo = true;
            // The localized widget title is formatted with the widget's ZOrder.
            WidgetOrderName = string.Format(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Program_weather"), widgetData.ZOrder);

            #region 数据还原
            if (SelectWidget == null || SelectWidget.Metadata == null)
                return;

            // Metadata is either the live object or serialized text. A deserialized copy is stored
            // back, so the next restore takes the direct path.
            if (SelectWidget.Metadata is WeatherMediaInfo metadataInfo)
            {
                MediaInfo = metadataInfo;
            }
            else
            {
                var weatherMediaInfo = Brireria.Base.Utils.Helper.iJsonConvert.DeserializeObject<WeatherMediaInfo>(SelectWidget.Metadata.ToString());
                if (weatherMediaInfo != null)
                {
                    MediaInfo = weatherMediaInfo;
                    SelectWidget.Metadata = weatherMediaInfo;
                }
            }

            if (MediaInfo == null)
                return;

            // SetCodeValue runs only when the stored city name is blank, before that name is
            // copied into CityName.
            if (string.IsNullOrWhiteSpace(MediaInfo.AreaAttribute.City))
            {
                MediaInfo.SetCodeValue();
            }
            CityName = MediaInfo.AreaAttribute.City;
            // Starts an asynchronous lookup; its results fill CityStringList later on the
            // dispatcher.
            GetCityStrListFromHrfeng();

            if (MediaInfo.Effects.MoveType != MoveType.NONE)
            {
                SelectedScrollType = ScrollTypeList.FirstOrDefault(x => x.Svalue == MediaInfo.Effects.MoveType.ToString());
            }

            // The handlers are still detached here, so ModelPropertyChanged does not copy this
            // value straight back.
            IsShowInOneLine = MediaInfo.IsShowInOneLine;

            if (MediaInfo.DisItems == null)
            {
                // Default items depend on IsJt when the stored data has none.
                MediaInfo.DisItems = WeatherRTdataItems.SetWeatherDefault(IsJt).ToList();
            }
            // Setting null and then a new collection gives bindings a clean reset. The copy means
            // panel edits do not touch MediaInfo.DisItems until ModelPropertyChanged writes them
            // back. Invoke runs the assignment synchronously on the UI thread.
            DisplayItems = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                DisplayItems = new ObservableCollection<EnvironmentDataItem>(Brireria.Base.Utils.Helper.iJsonConvert.CopyObject(MediaInfo.DisItems));
            });

            UpdateTextInfo();
            // Throws ArgumentException when TextColor is empty or not six or eight hex digits
            // after an optional '#'.
            SelectedBrush = ConvertHexToSolidColorBrush(MediaInfo.TextInfo.TextColor);

            // 静态和滚动,两个不能同时选中
            IsStatic = MediaInfo.Effects.MoveType == MoveType.NONE;
            IsScroll = !IsStatic;

            SetPreview();

            #endregion 数据还原

            // From here on, edits to the widget, to this view model and to MediaInfo, its Effects
            // and its font all reach their handlers. The -= before each += prevents a double
            // subscription on the same object.
            widgetData.PropertyChanged += SelectWidgetPropertyChanged;
            PropertyChanged += ModelPropertyChanged;
            if (MediaInfo != null)
            {
                MediaInfo.Effects.PropertyChanged -= EffectsPropertyChanged;
                MediaInfo.Effects.PropertyChanged += EffectsPropertyChanged;
                MediaInfo.TextInfo.Font.PropertyChanged -= MediaInfoTextInfoFont_PropertyChanged;
                MediaInfo.TextInfo.Font.PropertyChanged += MediaInfoTextInfoFont_PropertyChanged;
                MediaInfo.PropertyChanged -= WeatherMediaInfo_PropertyChanged;
                MediaInfo.PropertyChanged += WeatherMediaInfo_PropertyChanged;
            }
            // Saves are allowed again once the handlers are attached.
            IsLoadingTextPropertyInfo = false;
        }

        /// <summary>
        /// A Duration change goes to the preview as int and saves with duration recalculation. Any
        /// other widget property change just saves.
        /// </summary>
        private void SelectWidgetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectWidget == null || MediaInfo == null)
                return;
            SimpleWeatherWidgetPreview simpleWeatherWidgetPreview = null;
            if (SelectWidget != null && PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is SimpleWeatherWidgetPreview weatherMediaInfo)
            {
                simpleWeatherWidgetPreview = weatherMediaInfo;
            }
            switch (e.PropertyName)
            {
                case "Duration":
                    simpleWeatherWidgetPreview?.SetWidgetDuration((int)SelectWidget.Duration);
                    SaveWidgetDataWithDurationRecalculate(true);
                    break;
                default:
                    SaveWidgetData();
                    break;
            }
        }

        /// <summary>
        /// Listed properties fall through to SaveData at the end. Unlisted ones, and the early
        /// returns on null DisplayItems, empty CityName, null SelectedCityItem or null
        /// SelectedFont, end without saving.
        /// </summary>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MediaInfo == null)
                return;
            SimpleWeatherWidgetPreview simpleWeatherWidgetPreview = null;
            if (SelectWidget != null && PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is SimpleWeatherWidgetPreview weatherMediaInfo)
            {
                simpleWeatherWidgetPreview = weatherMediaInfo;
            }
            switch (e.PropertyName)
            {
                case "SelectedBrush":
                    SetWidgetFontColor();
                    SetFont(simpleWeatherWidgetPreview);
                    break;
                case "DisplayItems":
                    if (DisplayItems == null || MediaInfo == null)
                        return;
                    // Rebuilds MediaInfo.Regular from the current items and screen orientation.
                    MediaInfo.SetRegular(DisplayItems.ToList(), IsJt);
                    //获取温度单位信息
                    var temperatureItem = DisplayItems.FirstOrDefault(r => (r.Key == "$c" || r.Key == "$t") && r.IsSelected == true);
                    if (temperatureItem != null && temperatureItem.UnitStr != null)
                    {
                        MediaInfo.TemperatureUnit = (temperatureItem.UnitStr.Contains('℉') || temperatureItem.UnitStr.Contains('F')) ? TemperatureUnit.Fahrenheit : TemperatureUnit.Celsius;
                        MediaInfo.IsShowUnit = (temperatureItem.UnitStr.Contains('℉') || temperatureItem.UnitStr.Contains('℃'));
                    }
                    MediaInfo.DisItems = DisplayItems?.ToList();
                    SetDisplayItems();
                    break;
                case "SelectedScrollType":
                    if (SelectedScrollType != null)
                    {
                        // Enum.Parse throws if Svalue is not a MoveType member name.
                        MediaInfo.Effects.MoveType = (MoveType)Enum.Parse(typeof(MoveType), SelectedScrollType.Svalue);
                    }
                    simpleWeatherWidgetPreview?.SetDisplayStyle(MediaInfo);
                    break;
                case "IsStatic":

                    // Turning static off leaves MoveType alone; the IsScroll case sets it instead.
                    if (IsStatic)
                    {
                        MediaInfo.Effects.MoveType = MoveType.NONE;
                        SetFont(simpleWeatherWidgetPreview);
                    }
                    RaisePropertyChanged("IsDurationVisible");
                    RaisePropertyChanged("IsDurationEnabled");
                    break;
                case "IsScroll":
                    if (IsScroll)
                    {
                        // Defaults to the first scroll type, which throws if the list is empty.
                        // Assigning it re-enters this handler through SelectedScrollType, which
                        // sets MoveType and saves.
                        if (SelectedScrollType == null)
                        {
                            SelectedScrollType = ScrollTypeList[0];
                        }
                        MediaInfo.Effects.MoveType = (MoveType)Enum.Parse(typeof(MoveType), ScrollTypeList.FirstOrDefault(x => x.Svalue == SelectedScrollType?.Svalue)?.Svalue);
                        SetFont(simpleWeatherWidgetPreview);
                    }
                    RaisePropertyChanged("IsDurationVisible");
                    RaisePropertyChanged("IsDurationEnabled");
                    break;
                case "CityName":
                    // An empty name is skipped without saving, but whitespace still sends a
                    // request.
                    if (CityName == "")
                        return;
                    GetCityStrListFromHrfeng();
                    break;
                case "SelectedCityItem":
                    if (SelectedCityItem == null)
                        return;
                    MediaInfo.CityNewCode = SelectedCityItem.CityCode;
                    MediaInfo.WeatherSource = SelectedCityItem.TypeSource;
                    MediaInfo.Language = CommonAppConfig.AppCurrentLanguage.ToString();
                    // The chained assignment also sets CityName, which re-enters this handler and
                    // starts another lookup with the chosen city's name.
                    MediaInfo.AreaAttribute.City = CityName = SelectedCityItem.City;
                    break;
                case "SelectedFont":
                    if (SelectedFont == null)
                        return;
                    // Replaces the whole family list with the single selected family.
                    MediaInfo.TextInfo.Font.Family = new ObservableCollection<string> { SelectedFont.FontFamilyName };
                    SetFont(simpleWeatherWidgetPreview);
                    break;
                case "IsShowInOneLine":
                    MediaInfo.IsShowInOneLine = IsShowInOneLine;
                    SetFont(simpleWeatherWidgetPreview);
                    break;
                default:
                    return;
            }
            SaveData(null);
        }

        /// <summary>
        /// 是否单行显示
        /// </summary>
        private bool _isShowInOneLine;
        /// <summary>
        /// 是否单行显示
        /// </summary>
        public bool IsShowInOneLine
        {
            // Only IsDurationEnabled is raised, since visibility is always true. A change also
            // reaches ModelPropertyChanged, which copies the value into MediaInfo and resends the
            // font.
            get => _isShowInOneLine;
            set
            {
                var oldValue = _isShowInOneLine;
                if (SetProperty(ref _isShowInOneLine, value, true))
                {
                    // 添加日志：单行/多行模式变更
                    NLogHelper.LogDebug($"天气媒体播放时长控制：显示模式已变更 单行/多行: {oldValue} -> {value}，将更新播放时长可用性状态");
                    RaisePropertyChanged("IsDurationEnabled");
                }
            }
        }

        /// <summary>
        /// Sends Regular, the unit enum's name (for example "Fahrenheit") and "show" or "hide" for
        /// the unit symbol. MediaInfo is checked only after the lookup, and a missing preview makes
        /// every call a no-op.
        /// </summary>
        private void SetDisplayItems()
        {
            SimpleWeatherWidgetPreview simpleWeatherWidgetPreview = null;
            if (SelectWidget != null && PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is SimpleWeatherWidgetPreview weatherMediaInfo)
            {
                simpleWeatherWidgetPreview = weatherMediaInfo;
            }
            if (MediaInfo == null)
                return;
            simpleWeatherWidgetPreview?.SetCustomContent(MediaInfo.Regular);
            simpleWeatherWidgetPreview?.SetTmpUnit(MediaInfo.TemperatureUnit.ToString());

            simpleWeatherWidgetPreview?.SetTmpSymbol(MediaInfo.IsShowUnit ? "show" : "hide");
        }

        /// <summary>
        /// A WPF brush's string form is its colour as "#AARRGGBB", which
        /// ConvertHexToSolidColorBrush parses back through its eight-digit branch.
        /// </summary>
        private void SetWidgetFontColor()
        {
            if (MediaInfo == null)
                return;
            MediaInfo.TextInfo.TextColor = SelectedBrush.ToString();
        }

        /// <summary>
        /// Example: "#80FF0000" loses the '#', has length 8 and parses as alpha 128, red 255, green
        /// 0, blue 0. "#00FF00" keeps alpha 255. Non-hex digits make byte.Parse throw
        /// FormatException, and three-digit short forms are rejected by the length check.
        /// </summary>
        public static SolidColorBrush ConvertHexToSolidColorBrush(string hexColor)
        {
            // 验证输入的十六进制颜色字符串是否有效
            if (string.IsNullOrEmpty(hexColor))
            {
                throw new ArgumentException("输入的十六进制颜色字符串不能为空。");
            }

            // 移除可能存在的前缀 #
            if (hexColor.StartsWith("#"))
            {
                hexColor = hexColor.Substring(1);
            }

            // 检查长度是否为 6 或 8
            if (hexColor.Length != 6 && hexColor.Length != 8)
            {
                throw new ArgumentException("输入的十六进制颜色字符串格式不正确，应为 #RRGGBB 或 #AARRGGBB。");
            }

            // 默认透明度为 255 (完全不透明)
            byte alpha = 255;
            byte red, green, blue;



            if (hexColor.Length == 6)
            {
                // 解析 RGB 分量
                red = byte.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                green = byte.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                blue = byte.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

            }
            else
            {
                // 解析 ARGB 分量
                alpha = byte.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                red = byte.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                green = byte.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                blue = byte.Parse(hexColor.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            }

            // 使用可选的 ARGB 值创建 Color 对象
            Color color = Color.FromArgb(alpha, red, green, blue);

            // 根据 Color 对象创建 SolidColorBrush
            SolidColorBrush brush = new SolidColorBrush(color);

            return brush;
        }

        #region SetDisplayList

        /// <summary>
        /// The command is created on first read and reused afterwards.
        /// </summary>
        private ICommand _setDisplayList = null;
        public ICommand SetDisplayListCommand
        {
            get
            {
                if (_setDisplayList == null)
                {
                    _setDisplayList = new DelegateCommand<object>(SetDisplayList);
                }
                return _setDisplayList;
            }
        }

        /// <summary>
        /// Passes a deep copy of DisplayItems to the modal editor, so its edits stay out of the
        /// live list. Flag 1 replaces DisplayItems with another copy, which makes
        /// ModelPropertyChanged rebuild Regular and save; any other flag changes nothing. SaveData
        /// runs after the dialog closes, whatever the result.
        /// </summary>
        private void SetDisplayList(object obj)
        {
            var environmentDataItems = MediaInfo == null ? null : Brireria.Base.Utils.Helper.iJsonConvert.CopyObject(DisplayItems);
            var environmentDataWindow = new EnvironMentEdit(environmentDataItems, MediaTypeEnum.SIMPLE_WEATHER, true, IsJt);
            var dataContext = environmentDataWindow.DataContext as EnviromentDataViewModel;
            if (dataContext == null)
                return;
            dataContext.SetListAction = (flag, items) =>
            {
                if (flag == 0)
                    return;
                if (flag == 1)
                {
                    DisplayItems = Brireria.Base.Utils.Helper.iJsonConvert.CopyObject(items);
                }
            };
            environmentDataWindow.ShowDialog();
            SaveData(null);
        }
        #endregion

        /// <summary>
        /// 获取和风城市列表
        /// </summary>
        private void GetCityStrListFromHrfeng()
        {
            // Requests up to 50 matches for CityName in the current app language. A new HttpClient
            // is made per call, and the result arrives later through HandleNodeResponseData.
            NetHttpClient netHttpClient = new(new HttpClient());
            string url = new UrlModel().WeatherUrlModel.WeatherCityList + "?location=" + CityName + "&lang=" + CommonAppConfig.AppCurrentLanguage.ToString() + "&number=50";
            netHttpClient.GetAsync<CityProperty.WeatherCityResponse>(url, new Dictionary<string, string>(), null, null, HandleNodeResponseData, null);
        }

        /// <summary>
        /// A missing response or payload is logged as an error and leaves CityStringList as it was.
        /// </summary>
        private void HandleNodeResponseData(HttpResponseData<CityProperty.WeatherCityResponse> result)
        {
            if (result == null || result.Data == null)
            {
                NLogHelper.LogError("weather HandleNodeResponseData resultData == null || resultData.Data == null");
                return;
            }
            OnGetCityListFromhf(result.Data.CityList);
        }

        /// <summary>
        /// Runs synchronously on the UI thread because CityStringList is bound. Entries are
        /// deduplicated by CityCode, fall back to ParentCity when City is null or empty, and always
        /// get TypeSource 1, which later becomes MediaInfo.WeatherSource.
        /// </summary>
        private void OnGetCityListFromhf(List<WeatherCityMatchItem> data)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                CityStringList.Clear();
                WeatherCityMatchListInfo weatherCityMatchListInfo = new WeatherCityMatchListInfo();
                weatherCityMatchListInfo.WeatherCityMatchList = new ObservableCollection<WeatherCityMatchItem>(data);
                if (weatherCityMatchListInfo != null && weatherCityMatchListInfo.StatusCode == 0 && weatherCityMatchListInfo.WeatherCityMatchList != null)
                {
                    foreach (WeatherCityMatchItem item in weatherCityMatchListInfo.WeatherCityMatchList)
                    {
                        if (CityStringList.FirstOrDefault(x => x.CityCode == item.CityCode) == null)
                        {
                            CityStringList.Add(new SelectedCityItem()
                            {
                                City = item.City == "" || item.City == null ? item.ParentCity : item.City,
                                CityString = item.CityString,
                                CityCode = item.CityCode,
                                TypeSource = 1
                            });
                        }
                    }
                }
            });
        }


        #region Common

        /// <summary>
        /// The command runs SaveData, so it too does nothing while a restore is running.
        /// </summary>
        private ICommand _dataChangedCommand;
        /// <summary>
        /// 数据停止输入
        /// </summary>
        public ICommand DataChangedCommand
        {
            get
            {
                if (_dataChangedCommand == null)
                {
                    _dataChangedCommand = new DelegateCommand<object>(SaveData);
                }
                return _dataChangedCommand;
            }
        }
        /// <summary>
        /// Stores the live MediaInfo object as the widget's metadata before saving, so the saved
        /// data reflects the current state.
        /// </summary>
        private void SaveData(object obj)
        {
            if (IsLoadingTextPropertyInfo)
                return;
            if (SelectWidget == null || MediaInfo == null)
                return;
            SelectWidget.Metadata = MediaInfo;  //更新控件数据
            SaveWidgetData();
        }

        /// <summary>
        /// 文本-字体-属性数据改变的事件
        /// </summary>
        private void TextFontPropertyChangedAction()
        {
            if (IsLoadingTextPropertyInfo)
                return;
            if (SelectWidget == null || MediaInfo == null)
                return;
            var simpleWeatherWidgetPreview = PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) as SimpleWeatherWidgetPreview;
            if (simpleWeatherWidgetPreview == null)
                return;
            string jSon = Newtonsoft.Json.JsonConvert.SerializeObject(MediaInfo.TextInfo);
            simpleWeatherWidgetPreview.SetFontStyle(jSon);
            SaveData(null);
        }


        /// <summary>
        /// 文本-字体-DataContext
        /// </summary>
        private TextAttributesBaseViewModel _textFontDataContext = null;
        /// <summary>
        /// 文本-字体-DataContext
        /// </summary>
        public TextAttributesBaseViewModel TextFontDataContext
        {
            get => _textFontDataContext;
            set => SetProperty(ref _textFontDataContext, value, true);
        }

        /// <summary>
        /// Hands the same TextInfo instance to the text view model, so its edits change MediaInfo
        /// directly and then call back through PropertyChangedAction.
        /// </summary>
        private void UpdateTextInfo()
        {
            if (MediaInfo == null)
                return;
            TextFontDataContext.TextPropertyInfo = MediaInfo.TextInfo;
        }


        #endregion
    }
}
