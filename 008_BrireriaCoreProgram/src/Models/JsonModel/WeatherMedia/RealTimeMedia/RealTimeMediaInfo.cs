/*
 * Holds the settings and screen state of a widget that shows live environmental readings: probe
 * temperature, noise, wind speed and direction, air temperature, pressure, humidity, PM2.5, PM10
 * and CO2. JSON-mapped members carry the saved settings, and members marked JsonIgnore hold
 * editor-only state such as font choices, labels and row visibility. The constructor builds
 * default text styles, the default regular text, the update period and a layout taken from the
 * chosen style, in an order later steps depend on. CalcRTVisible works out how many data rows fit
 * the height and which rows get them. initRegularContents builds per-key unit entries, which
 * getRegularContents serializes.
 */
using Config;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RealTimeMedia;
using Brireria.Core.Program.Models.JsonModel.RichText;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia
{
    /// <summary>
    /// View model for one widget. Every bindable property stores its value through the
    /// ViewModelBase helper SetProperty, except the three display-mode flags, which set their
    /// fields by hand and call RaisePropertyChanged themselves.
    /// </summary>
    public class RealTimeMediaInfo : ViewModelBase
    {
        /// <summary>
        /// Set only through HeightChange with "H". It starts at 0, so until a height arrives
        /// CalcRowCount divides 0 by the line height, gets 0 and raises it to 1 row.
        /// </summary>
        public int _height;
        private MemberValue _selectedStyle;
        private ObservableCollection<MemberValue> _styleList;

        private MemberValue _selectedDisplay;
        private ObservableCollection<MemberValue> _displayList;
        private MemberValue _selectedTempProbeUnit;
        private string _selectedWidgetFontName;

        private bool _isScroll;
        private bool _isPageSwitch;

        private string _selectedValueFontName;
        private string _selectedUnitFontName;
        private string _selectedFixedTextFontName;

        private bool _isBoldChecked;
        private bool _isItalicChecked;
        private bool _isVerticalUp;
        private bool _isVerticalCenter;
        private bool _isVerticalDown;


        /// <summary>
        /// Kept in step with NormalizeUpdatePeriod by the UpdatePeriod setter, so it always holds a
        /// whole multiple of UpdatePeriodMinimum.
        /// </summary>
        private long _updatePeriod;
        /// <summary>
        /// Both the lower bound and the step size for NormalizeUpdatePeriod. The constructor also
        /// uses it as the initial UpdatePeriod.
        /// </summary>
        public const long UpdatePeriodMinimum = 60000L;

        private TemperatureUnit _temperatureUnit;

        private FixedTextInfo _fixedTextInfo;

        private TextProperty _textInfo;

        private TextProperty _valueTextInfo;

        private TextProperty _unitTextInfo;

        private int _temperatureCompensation;

        private DisplayStyle _displayStyle;

        private ObservableCollection<LayoutStyleItem> _layoutStyleList;

        private ObservableCollection<RegularContentItem> _regularContents;
        /// <summary>
        /// Only the tag "H" is acted on; any other tag is ignored and keeps the stored height. Each
        /// accepted height recomputes the row slots at once, so RTVisibleList follows the new
        /// height straight away.
        /// </summary>
        public void HeightChange(string str, int height)
        {
            if (str == "H")
            {
                _height = height;
                CalcRTVisible();
            }
        }

        /// <summary>
        /// Handler for CommonAppConfig.AppLanguageChanged, subscribed in the constructor. It reads
        /// StyleList, so it needs the list to be built already; a null list throws and ends up in
        /// the catch below.
        /// </summary>
        private void LangChanged(object? sender, LanguageType e)
        {
            try
            {
                NLogHelper.LogDebug($"RealTimeMediaInfo LangChanged {e}");
                // The temporary list holds the same MemberValue objects as StyleList, since
                // MemberValue is a reference type (it is used with ?.). Whatever UpdateMember does
                // to them is therefore seen through StyleList and SelectedStyle.
                var styles = StyleList;
                var tempList = new List<MemberValue>(styles.Count);
                foreach (var style in styles)
                {
                    tempList.Add(style);
                }
                MemberValue.UpdateMember(tempList);
                // Raising both names makes bindings re-read the list and the selected item, even
                // though neither reference changed.
                RaisePropertyChanged(nameof(StyleList));
                RaisePropertyChanged(nameof(SelectedStyle));
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed refresh never propagates back to
                // whatever raised the language event.
                NLogHelper.LogError("多语言异常", ex);
            }
        }

        /// <summary>
        /// Each template is a resource label followed by a placeholder key and a newline, for
        /// example the temperature label plus "$t". The text is resolved once, when the object is
        /// created, in the language active at that moment. The position template puts the standard
        /// entity &amp;#160; (a non-breaking space) between its two placeholders.
        /// </summary>
        private string position = $"{ResourceDictionaryManager.GetResource("Position")}$longitude&#160;$latitude\n";
        private string altitude = $"{ResourceDictionaryManager.GetResource("Altitude")}$altitude\n";
        private string temperature = $"{ResourceDictionaryManager.GetResource("PLMWeather_Temperature")}$t\n";
        private string noise = $"{ResourceDictionaryManager.GetResource("Label_Noise")}$n\n";
        private string windSpeed = $"{ResourceDictionaryManager.GetResource("Label_WindSpeed")}$WS\n";
        private string windDirection = $"{ResourceDictionaryManager.GetResource("Label_WindDirection")}$WD\n";
        private string airTemperature = $"{ResourceDictionaryManager.GetResource("Label_AirTemperature")}$AT\n";
        private string airPressure = $"{ResourceDictionaryManager.GetResource("Label_AirPressure")}$AP\n";
        private string humidity = $"{ResourceDictionaryManager.GetResource("PLMWeather_Humidity")}$AH\n";
        private string pm25 = $"{ResourceDictionaryManager.GetResource("Label_PM25")}$PM2.5\n";
        private string pm10 = $"{ResourceDictionaryManager.GetResource("Label_PM10")}$PM10\n";
        private string co2 = $"{ResourceDictionaryManager.GetResource("Label_CO2")}$CO2\n";

        /// <summary>
        /// The order of steps matters. The text styles must exist before ConvertStyle or the
        /// font-family setters read them, StyleList must be filled before SelectedStyle is taken
        /// from it, and SelectedStyle must be set before ConvertStyle reads its Svalue.
        /// </summary>
        public RealTimeMediaInfo(ProgramType programType = ProgramType.Common)
        {
            // The handler is attached per instance to a static event.
            CommonAppConfig.AppLanguageChanged += LangChanged;
            // Base style for label text: size 20, red text, and a background whose alpha byte is
            // 00, so it is fully transparent. The shadow is off, with zero radius and offset.
            TextInfo = new TextProperty
            {
                BackgroundColor = "#00FFFFFF",
                TextColor = "#FF0000",
                Font = new CustomFont
                {
                    Style = CustomFontStyle.NORMAL,
                    Size = 20,
                    IsUnderline = false
                },
                ShadowColor = "#00ff00",
                ShadowEnable = false,
                ShadowRadius = 0,
                ShadowDx = 0,
                ShadowDy = 0
            };
            // Serializing once and deserializing three times gives three separate TextProperty
            // objects with the same values. Editing the value, unit or fixed-text style later
            // therefore never changes TextInfo or the other two. Assigning TextInfo directly would
            // share one object among all four.
            var jsonTextInfo = iJsonConvert.SerializeObject(TextInfo, FormatType.Indented);
            ValueTextInfo = iJsonConvert.DeserializeObject<TextProperty>(jsonTextInfo);
            UnitTextInfo = iJsonConvert.DeserializeObject<TextProperty>(jsonTextInfo);
            // FixedTextInfo gets its own copy of the text style. CalcRTVisible and
            // FixedTextFontFamily read FixedTextInfo.TextInfo.Font, so this must not be null.
            FixedTextInfo = new FixedTextInfo();
            FixedTextInfo.TextInfo = iJsonConvert.DeserializeObject<TextProperty>(jsonTextInfo);
            // The default display is static on a single line. The scroll and page-switch settings
            // are still filled in (marquee-up at speed 3; a page hold of 10000 with a 1000
            // in-animation of type 0), so switching the mode later finds values already there.
            DisplayStyle = new DisplayStyle
            {
                Type = SwitchingType.STATIC,
                SingleLine = true,
                ScrollAttributes = new ScrollAttributes
                {
                    Effect = new ScrollEffect
                    {
                        MoveType = MoveType.MARQUEE_UP,
                        Speed = 3
                    }
                },
                PageSwitchAttributes = new PageSwitchAttributes
                {
                    RemainDuration = 10000,
                    InAnimation = new Animation()
                    {
                        Type = 0,
                        Duration = 1000
                    }
                }
            };
            // Regular is still "" at this point, so the parameterless SetRegular takes its branch
            // and writes the default text and DisItems.
            SetRegular();
            // Goes through the normalizing setter, which leaves 60000 unchanged.
            UpdatePeriod = UpdatePeriodMinimum;

            // The style list comes from MemberValue.GetStyleRT. The code below indexes [0] and,
            // for some program types, [1], so that list needs at least two entries.
            StyleList = new ObservableCollection<MemberValue>(new MemberValue().GetStyleRT());
            // StyleIndex counts from 1 while StyleList is indexed from 0. Here index 1 goes with
            // StyleList[0], and index 2 with StyleList[1].
            StyleIndex = 1;
            SelectedStyle = StyleList[0];
            // Program types for which IsJtProgram is true start on the second style instead of the
            // first.
            if (programType.IsJtProgram())
            {
                StyleIndex = 2;
                SelectedStyle = StyleList[1];
            }

            // Builds LayoutStyleList from the style just chosen. LayoutStyleList is still null
            // here, so the vertical alignment falls back to CENTER.
            ConvertStyle();
        }

        /// <summary>
        /// Filled only by the parameterless SetRegular, and only when it builds the default text.
        /// Otherwise it keeps its earlier value, which may be null.
        /// </summary>
        public List<EnvironmentDataItem> DisItems { get; set; }
        /// <summary>
        /// SpeedLevel and SpeedPx are stored separately. Nothing in this class derives one from the
        /// other.
        /// </summary>
        private int _speedLevel = 3;
        /// <summary>
        /// 速度等级，默认3
        /// </summary>
        public int SpeedLevel
        {
            get
            {
                return _speedLevel;
            }
            set
            {
                SetProperty(ref _speedLevel, value);
            }
        }

        private int _speedPx = 160;
        /// <summary>
        /// 速度等级对应的具体速度，默认3档为160px
        /// </summary>
        public int SpeedPx
        {
            get
            {
                return _speedPx;
            }
            set
            {
                SetProperty(ref _speedPx, value);
            }
        }

        /// <summary>
        /// ConvertStyle switches on this item's Svalue, so it must be non-null before ConvertStyle
        /// runs.
        /// </summary>
        public MemberValue SelectedStyle
        {
            get
            {
                return _selectedStyle;
            }
            set
            {
                SetProperty(ref _selectedStyle, value);
            }
        }
        /// <summary>
        /// Left out of JSON and rebuilt by each constructor, so a loaded widget gets a new list. A
        /// deserialized SelectedStyle is then a different object from the entries in this list.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<MemberValue> StyleList
        {
            get
            {
                return _styleList;
            }
            set
            {
                SetProperty(ref _styleList, value);
            }
        }

        public MemberValue SelectedDisplay
        {
            get
            {
                return _selectedDisplay;
            }
            set
            {
                SetProperty(ref _selectedDisplay, value);
            }
        }

        public ObservableCollection<MemberValue> DisplayList
        {
            get
            {
                return _displayList;
            }
            set
            {
                SetProperty(ref _displayList, value);
            }
        }

        /// <summary>
        /// When set, its Mvalue takes precedence in both initRegularContents overloads over the
        /// unit index guessed from the temperature unit text.
        /// </summary>
        public MemberValue SelectedTempProbeUnit
        {
            get
            {
                return _selectedTempProbeUnit;
            }
            set
            {
                SetProperty(ref _selectedTempProbeUnit, value);
            }
        }


        /// <summary>
        /// The FontFamily setter overwrites this with the new family's Source, so the two stay in
        /// step when the family is changed through FontFamily.
        /// </summary>
        private string _selectedFontName = CustomFontManager.DefaultFontName;
        /// <summary>
        /// 自定义字体
        /// </summary>
        public string SelectedFontName
        {
            get
            {
                return _selectedFontName;
            }
            set
            {
                SetProperty(ref _selectedFontName, value);
            }
        }

        [JsonIgnore]
        public string SelectedWidgetFontName
        {
            get
            {
                return _selectedWidgetFontName;
            }
            set
            {
                SetProperty(ref _selectedWidgetFontName, value);
            }
        }

        /// <summary>
        /// Starts true, matching the STATIC default in the constructor. IsStatic, IsScroll and
        /// IsPageSwitch act as a group where setting one to true clears the other two.
        /// </summary>
        private bool _isStatic = true;
        /// <summary>
        /// 静止
        /// </summary>
        public bool IsStatic
        {
            get { return _isStatic; }
            set
            {
                // The other two flags are cleared through their fields, so only IsStatic announces
                // a change. Setting a flag to false clears nothing, so all three can be false at
                // once.
                _isStatic = value;
                if (value)
                {
                    _isScroll = false;
                    _isPageSwitch = false;
                }
                RaisePropertyChanged(nameof(IsStatic));
            }
        }

        /// <summary>
        /// 滚动
        /// </summary>
        public bool IsScroll
        {
            get
            {
                return _isScroll;
            }
            set
            {
                // Same pattern as IsStatic: true clears the page-switch and static fields without
                // announcing them, and false changes only this flag.
                _isScroll = value;
                if (value)
                {
                    _isPageSwitch = false;
                    _isStatic = false;
                }
                RaisePropertyChanged(nameof(IsScroll));
            }
        }

        /// <summary>
        /// 翻页
        /// </summary>
        public bool IsPageSwitch
        {
            get
            {
                return _isPageSwitch;
            }
            set
            {
                // Same pattern: true clears the scroll and static fields, and only IsPageSwitch
                // announces a change.
                _isPageSwitch = value;
                if (value)
                {
                    _isScroll = false;
                    _isStatic = false;
                }
                RaisePropertyChanged(nameof(IsPageSwitch));
            }
        }
        [JsonIgnore]
        public string SelectedValueFontName
        {
            get
            {
                return _selectedValueFontName;
            }
            set
            {
                SetProperty(ref _selectedValueFontName, value);
            }
        }

        [JsonIgnore]
        public string SelectedUnitFontName
        {
            get
            {
                return _selectedUnitFontName;
            }
            set
            {
                SetProperty(ref _selectedUnitFontName, value);
            }
        }

        [JsonIgnore]
        public string SelectedFixedTextFontName
        {
            get
            {
                return _selectedFixedTextFontName;
            }
            set
            {
                SetProperty(ref _selectedFixedTextFontName, value);
            }
        }

        /// <summary>
        /// Stored as a separate flag. Setting it does not change any Font in the TextProperty
        /// objects.
        /// </summary>
        [JsonIgnore]
        public bool IsBoldChecked
        {
            get
            {
                return _isBoldChecked;
            }
            set
            {
                SetProperty(ref _isBoldChecked, value);
            }

        }

        [JsonIgnore]
        public bool IsItalicChecked
        {
            get
            {
                return _isItalicChecked;
            }
            set
            {
                SetProperty(ref _isItalicChecked, value);

            }
        }

        /// <summary>
        /// The three vertical flags are independent properties. Nothing here keeps them mutually
        /// exclusive.
        /// </summary>
        [JsonIgnore]
        public bool IsVerticalUp
        {
            get
            {
                return _isVerticalUp;
            }
            set
            {
                SetProperty(ref _isVerticalUp, value);

            }
        }

        [JsonIgnore]
        public bool IsVerticalCenter
        {
            get
            {
                return _isVerticalCenter;
            }
            set
            {
                SetProperty(ref _isVerticalCenter, value);

            }
        }

        [JsonIgnore]
        public bool IsVerticalDown
        {
            get
            {
                return _isVerticalDown;
            }
            set
            {
                SetProperty(ref _isVerticalDown, value);
            }
        }

        /// <summary>
        /// Rounds up to the next multiple of the minimum, with the minimum as the floor. For
        /// example, 30000 gives 60000, 120000 stays 120000, and 0 or a negative value gives 60000.
        /// </summary>
        public static long NormalizeUpdatePeriod(long value)
        {
            if (value < UpdatePeriodMinimum)
            {
                return UpdatePeriodMinimum;
            }

            // Only values that are not already an exact multiple reach the rounding step.
            if (value % UpdatePeriodMinimum != 0L)
            {
                // Integer ceiling division. For 90000: (90000 + 59999) / 60000 = 2, and 2 * 60000
                // = 120000.
                return ((value + UpdatePeriodMinimum - 1L) / UpdatePeriodMinimum) * UpdatePeriodMinimum;
            }

            return value;
        }

        /// <summary>
        /// Written and read under the JSON name "updatePeriod".
        /// </summary>
        [JsonProperty("updatePeriod")]
        public long UpdatePeriod
        {
            get
            {
                return _updatePeriod;
            }
            set
            {
                // Every assignment is normalized, including values set while reading JSON through
                // this property's setter, so a stored 90000 loads as 120000.
                SetProperty(ref _updatePeriod, NormalizeUpdatePeriod(value));
            }
        }

        [JsonProperty("temperatureUnit")]
        public TemperatureUnit TemperatureUnit
        {
            get
            {
                return _temperatureUnit;
            }
            set
            {
                SetProperty(ref _temperatureUnit, value);
            }
        }

        /// <summary>
        /// A public field, excluded from JSON, that starts true. The class itself never changes it.
        /// </summary>
        [JsonIgnore]
        public bool IsLoadingInfo = true;

        /// <summary>
        /// Starts empty, which is the only state in which the parameterless SetRegular builds the
        /// default text.
        /// </summary>
        private string _regular = "";
        [JsonProperty("regular")]
        public string Regular
        {
            get
            {
                return _regular;
            }

            set
            {
                SetProperty(ref _regular, value);
            }
        }

        /// <summary>
        /// Serialized under "solidText". Its TextInfo is the style read by CalcRowCount and the
        /// FixedTextFontFamily setter.
        /// </summary>
        [JsonProperty("solidText")]
        public FixedTextInfo FixedTextInfo
        {
            get
            {
                return _fixedTextInfo;
            }
            set
            {
                SetProperty(ref _fixedTextInfo, value);
            }
        }

        /// <summary>
        /// JSON "textAttributes" holds the label style. The constructor uses it as the source for
        /// the value, unit and fixed-text copies, and FontFamily rewrites its Font.Family.
        /// </summary>
        [JsonProperty("textAttributes")]

        public TextProperty TextInfo
        {
            get
            {
                return _textInfo;
            }
            set
            {
                SetProperty(ref _textInfo, value);
            }
        }

        /// <summary>
        /// JSON "valueTextAttributes". Its font size is one of the sizes compared in CalcRowCount.
        /// </summary>
        [JsonProperty("valueTextAttributes")]

        public TextProperty ValueTextInfo
        {
            get
            {
                return _valueTextInfo;
            }
            set
            {
                SetProperty(ref _valueTextInfo, value);
            }
        }

        /// <summary>
        /// JSON "unitTextAttributes". Its font size is also compared in CalcRowCount, and
        /// UnitFontFamily rewrites its family.
        /// </summary>
        [JsonProperty("unitTextAttributes")]
        public TextProperty UnitTextInfo
        {
            get
            {
                return _unitTextInfo;
            }
            set
            {
                SetProperty(ref _unitTextInfo, value);
            }
        }

        /// <summary>
        /// Kept as a whole number. initRegularContents takes the temperature compensation from each
        /// EnvironmentDataItem, not from this property.
        /// </summary>
        [JsonProperty("temperatureCompensation")]
        public int TemperatureCompensation
        {
            get
            {
                return _temperatureCompensation;
            }
            set
            {
                SetProperty(ref _temperatureCompensation, value);
            }
        }

        /// <summary>
        /// JSON "displayStyle". The constructor's default is static single-line, with scroll and
        /// page-switch sub-settings ready.
        /// </summary>
        [JsonProperty("displayStyle")]
        public DisplayStyle DisplayStyle
        {
            get
            {
                return _displayStyle;
            }
            set
            {
                SetProperty(ref _displayStyle, value);
            }
        }

        /// <summary>
        /// JSON "layoutStyles". It is replaced as a whole by ConvertStyle or SetLayoutStyle, never
        /// edited in place here.
        /// </summary>
        [JsonProperty("layoutStyles")]
        public ObservableCollection<LayoutStyleItem> LayoutStyleList
        {
            get
            {
                return _layoutStyleList;
            }
            set
            {
                SetProperty(ref _layoutStyleList, value);
            }
        }

        /// <summary>
        /// JSON "regularContents". Either initRegularContents overload replaces it with a new
        /// collection.
        /// </summary>
        [JsonProperty("regularContents")]
        public ObservableCollection<RegularContentItem> RegularContents
        {
            get
            {
                return _regularContents;
            }
            set
            {
                SetProperty(ref _regularContents, value);
            }
        }

        /// <summary>
        /// Editor-only text, excluded from JSON.
        /// </summary>
        private string _fixedText = "";
        [JsonIgnore]
        public string FixedText
        {
            get
            {
                return _fixedText;
            }

            set
            {
                // Only "\r\n" pairs are removed, so a lone "\n" or "\r" stays. The value must not
                // be null, because Replace is called on it.
                SetProperty(ref _fixedText, value.Replace("\r\n", ""));
            }
        }

        /// <summary>
        /// default(Visibility) is Visible, so fixed text counts as shown at first. That makes
        /// CalcRowCount include its font size and gives the first row slot to fixed text.
        /// </summary>
        private Visibility _fixedTextVisibility;
        [JsonIgnore]
        public Visibility FixedTextVisibility
        {
            get
            {
                return _fixedTextVisibility;
            }
            set
            {
                SetProperty(ref _fixedTextVisibility, value);
            }
        }
        /// <summary>
        /// The only data row whose visibility starts Collapsed. The noise, wind, air and particle
        /// rows start as default(Visibility), which is Visible.
        /// </summary>
        private Visibility _tempVisibility = Visibility.Collapsed;
        [JsonIgnore]
        public Visibility TempVisibility
        {
            get
            {
                return _tempVisibility;
            }
            set
            {
                SetProperty(ref _tempVisibility, value);
            }
        }

        private Visibility _noiseVisibility;
        [JsonIgnore]
        public Visibility NoiseVisibility
        {
            get
            {
                return _noiseVisibility;
            }
            set
            {
                SetProperty(ref _noiseVisibility, value);
            }
        }

        private Visibility _wSVisibility;
        [JsonIgnore]
        public Visibility WSVisibility
        {
            get
            {
                return _wSVisibility;
            }
            set
            {
                SetProperty(ref _wSVisibility, value);
            }
        }

        private Visibility _wDVisibility;
        [JsonIgnore]
        public Visibility WDVisibility
        {
            get
            {
                return _wDVisibility;
            }
            set
            {
                SetProperty(ref _wDVisibility, value);
            }
        }

        private Visibility _airTempVisibility;
        [JsonIgnore]
        public Visibility AirTempVisibility
        {
            get
            {
                return _airTempVisibility;
            }
            set
            {
                SetProperty(ref _airTempVisibility, value);
            }
        }

        private Visibility _airPressureVisibility;
        [JsonIgnore]
        public Visibility AirPressureVisibility
        {
            get
            {
                return _airPressureVisibility;
            }
            set
            {
                SetProperty(ref _airPressureVisibility, value);
            }
        }
        private Visibility _humidityVisibility;
        [JsonIgnore]
        public Visibility HumidityVisibility
        { 
            get
            {
                return _humidityVisibility;
            }
            set
            {
                SetProperty(ref _humidityVisibility, value);
            }
        }

        private Visibility _pm25Visibiliyt;
        [JsonIgnore]
        public Visibility PM25Visibility
        {
            get
            {
                return _pm25Visibiliyt;
            }
            set
            {
                SetProperty(ref _pm25Visibiliyt, value);
            }
        }

        private Visibility _pm10Visibiliyt;
        [JsonIgnore]
        public Visibility PM10Visibility
        {
            get
            {
                return _pm10Visibiliyt;
            }
            set
            {
                SetProperty(ref _pm10Visibiliyt, value);
            }
        }

        private Visibility _co2Visibiliyt;
        [JsonIgnore]
        public Visibility CO2Visibility
        {
            get
            {
                return _co2Visibiliyt;
            }
            set
            {
                SetProperty(ref _co2Visibiliyt, value);
            }
        }
        /// <summary>
        /// Eleven slots, one per possible row: 0 fixed text, 1 probe temperature, 2 noise, 3 wind
        /// speed, 4 wind direction, 5 air temperature, 6 humidity, 7 air pressure, 8 PM2.5, 9 PM10,
        /// 10 CO2.
        /// </summary>
        private ObservableCollection<Visibility> _rtVisibleList;
        public ObservableCollection<Visibility> RTVisibleList
        {
            get
            {
                return _rtVisibleList;
            }
            set
            {
                SetProperty(ref _rtVisibleList, value);
            }
        }

        /// <summary>
        /// Gives the available rows to the visible items in a fixed priority that differs from slot
        /// order: fixed text, noise, temperature, air temperature, humidity, pressure, wind speed,
        /// wind direction, PM2.5, PM10, CO2. For example, with 3 rows, fixed text visible, noise
        /// hidden, and temperature, air temperature and humidity visible, slots 0, 1 and 5 become
        /// Visible and humidity stays Collapsed.
        /// </summary>
        public void CalcRTVisible()
        {
            // The list is created lazily on the first call with eleven Collapsed entries, so the
            // indexing below never goes out of range.
            if (RTVisibleList == null)
            {
                RTVisibleList = new ObservableCollection<Visibility>();
                for (int i = 0; i < 11; i++)
                {
                    RTVisibleList.Add(Visibility.Collapsed);
                }
            }
            // Every slot is reset on each call, so a row shown under an earlier, larger height or
            // font is hidden again.
            for (int i = 0; i < 11; i++)
            {
                RTVisibleList[i] = Visibility.Collapsed;
            }
            // All four TextProperty objects and their Font members must be non-null here, because
            // each one's size is read.
            var row = CalcRowCount(_height, FixedTextInfo.TextInfo.Font.Size, TextInfo.Font.Size, ValueTextInfo.Font.Size, UnitTextInfo.Font.Size);
            if (row == 0)
            {
                return;
            }
            // Each visible item uses one row, and the method stops as soon as none are left. Items
            // after that point keep the Collapsed set by the reset loop.
            if (FixedTextVisibility == Visibility.Visible)
            {
                RTVisibleList[0] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            // Noise is checked before the probe temperature even though its slot index is higher,
            // so with one free row after fixed text, noise wins over temperature.
            if (NoiseVisibility == Visibility.Visible)
            {
                RTVisibleList[2] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            if (TempVisibility == Visibility.Visible)
            {
                RTVisibleList[1] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            if (AirTempVisibility == Visibility.Visible)
            {
                RTVisibleList[5] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            if (HumidityVisibility == Visibility.Visible)
            {
                RTVisibleList[6] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            if (AirPressureVisibility == Visibility.Visible)
            {
                RTVisibleList[7] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            if (WSVisibility == Visibility.Visible)
            {
                RTVisibleList[3] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            if (WDVisibility == Visibility.Visible)
            {
                RTVisibleList[4] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            if (PM25Visibility == Visibility.Visible)
            {
                RTVisibleList[8] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            if (PM10Visibility == Visibility.Visible)
            {
                RTVisibleList[9] = Visibility.Visible;
                row--;
                if (row == 0)
                {
                    return;
                }
            }
            // CO2 is the last item in the order, so it returns whether or not rows remain.
            if (CO2Visibility == Visibility.Visible)
            {
                RTVisibleList[10] = Visibility.Visible;
                row--;
                return;
            }
        }

        /// <summary>
        /// Row count is the height divided by the line height of the largest font in play. For
        /// example, with label 20, value 30, unit 16 and visible fixed text 40, the largest size is
        /// 40. If that font's line height were 30, a height of 100 would give 100 / 30 = 3 rows.
        /// </summary>
        private int CalcRowCount(int height, int fixedTextSize, int labelSize, int valueSize, int unitSize)
        {
            // The larger of label and value size, then compared with the unit size below, gives
            // the largest of the three.
            var labelOrValueSize = labelSize > valueSize ? labelSize : valueSize;
            var tallestSize = labelOrValueSize > unitSize ? labelOrValueSize : unitSize;
            int r = 0;
            // The fixed-text size only counts when fixed text is shown, so a large hidden
            // fixed-text font does not reduce the row count.
            if (FixedTextVisibility == Visibility.Visible)
            {
                tallestSize = tallestSize > fixedTextSize ? tallestSize : fixedTextSize;
            }
            // Integer division drops any partial row.
            r = height / CalcFontHeight(tallestSize);
            // At least one row is always returned, even when the height is smaller than one line.
            if (r == 0)
            {
                r++;
            }
            return r;
        }

        /// <summary>
        /// Measures with System.Drawing.Font, whose size is in points by default and whose Height
        /// is the line spacing in pixels. FontFamily.Source here is this class's FontFamily
        /// property, so every size is measured in the label font, whichever family the value or
        /// unit text uses.
        /// </summary>
        private int CalcFontHeight(int fontSize)
        {
            var font = new System.Drawing.Font(FontFamily.Source, fontSize);
            return font.Height;
        }

        /// <summary>
        /// Position and altitude have no slot in RTVisibleList, so CalcRTVisible never gives them a
        /// row.
        /// </summary>
        private Visibility _positionVisibility = Visibility.Collapsed;
        [JsonIgnore]
        public Visibility PositionVisibility
        {
            get
            {
                return _positionVisibility;
            }
            set
            {
                SetProperty(ref _positionVisibility, value);
            }
        }


        private Visibility _altitudeVisibility = Visibility.Collapsed;
        [JsonIgnore]
        public Visibility AltitudeVisibility
        {
            get
            {
                return _altitudeVisibility;
            }
            set
            {
                SetProperty(ref _altitudeVisibility, value);
            }
        }

        /// <summary>
        /// The setter mirrors the chosen family into ValueTextInfo.Font.Family as a single-entry
        /// list. ValueTextInfo and its Font must already exist when it is assigned.
        /// </summary>
        private FontFamily _valueFontFamily = new FontFamily(CustomFontManager.DefaultFontName);
        /// <summary>
        /// value字体Family
        /// </summary>
        public FontFamily ValueFontFamily
        {
            get
            {
                return _valueFontFamily;
            }
            set
            {
                SetProperty(ref _valueFontFamily, value);
                // The old list is cleared and then replaced by a new one holding only this family,
                // so the font ends up with exactly one family name.
                ValueTextInfo.Font.Family.Clear();
                ValueTextInfo.Font.Family = new ObservableCollection<string>() { ValueFontFamily.Source };
            }
        }

        private FontFamily _unitFontFamily = new FontFamily(CustomFontManager.DefaultFontName);
        /// <summary>
        /// 单位字体Family
        /// </summary>
        public FontFamily UnitFontFamily
        {
            get
            {
                return _unitFontFamily;
            }
            set
            {
                // Same mirroring as ValueFontFamily, applied to UnitTextInfo.
                SetProperty(ref _unitFontFamily, value);
                UnitTextInfo.Font.Family.Clear();
                UnitTextInfo.Font.Family = new ObservableCollection<string>() { UnitFontFamily.Source };
            }
        }

        private FontFamily _fixedTextFontFamily = new FontFamily(CustomFontManager.DefaultFontName);
        /// <summary>
        /// 固定文字的字体Family
        /// </summary>
        public FontFamily FixedTextFontFamily
        {
            get
            {
                return _fixedTextFontFamily;
            }
            set
            {
                // Mirrors into FixedTextInfo.TextInfo, so FixedTextInfo must not be null when this
                // is assigned.
                SetProperty(ref _fixedTextFontFamily, value);
                FixedTextInfo.TextInfo.Font.Family.Clear();
                FixedTextInfo.TextInfo.Font.Family = new ObservableCollection<string>() { FixedTextFontFamily.Source };
            }
        }
        /// <summary>
        /// The label-font property. Besides TextInfo, it also drives CalcFontHeight and
        /// SelectedFontName.
        /// </summary>
        private FontFamily _fontFamily = new FontFamily(CustomFontManager.DefaultFontName);
        /// <summary>
        /// 字体Family
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                return _fontFamily;
            }
            set
            {
                SetProperty(ref _fontFamily, value);
                // Unlike the other three family setters, this one also updates the selected font
                // name. A null value throws here.
                SelectedFontName = value.Source;
                TextInfo.Font.Family.Clear();
                TextInfo.Font.Family = new ObservableCollection<string>() { FontFamily.Source };
            }
        }

        /// <summary>
        /// FontStyle, FontWeight and IsTextUnderLine are excluded from JSON and only stored. They
        /// do not update TextInfo.Font.
        /// </summary>
        private FontStyle _fontStyle = FontStyles.Normal;
        /// <summary>
        /// 字体样式
        /// </summary>
        [JsonIgnore]
        public FontStyle FontStyle
        {
            get
            {
                return _fontStyle;
            }
            set
            {
                SetProperty(ref _fontStyle, value);
            }
        }

        private FontWeight _fontWeight = FontWeights.Normal;
        /// <summary>
        /// 字体粗细
        /// </summary>
        [JsonIgnore]
        public FontWeight FontWeight
        {
            get
            {
                return _fontWeight;
            }
            set
            {
                SetProperty(ref _fontWeight, value);
            }
        }

        private bool _isTextUnderLine = false;
        /// <summary>
        /// 是否有下划线
        /// </summary>
        [JsonIgnore]
        public bool IsTextUnderLine
        {
            get
            {
                return _isTextUnderLine;
            }
            set
            {
                SetProperty(ref _isTextUnderLine, value);
            }
        }

        /// <summary>
        /// Set together with SelectedStyle in the constructor (1 for the first style, 2 for the
        /// second). The two setters do not update each other.
        /// </summary>
        private int _styleIndex = 0;
        public int StyleIndex
        {
            get
            {
                return _styleIndex;
            }
            set
            {
                SetProperty(ref _styleIndex, value);
            }
        }

        #region 不需要集成在RTInfo中的属性

        /// <summary>
        /// These labels are read from resources once, when the object is created. LangChanged
        /// refreshes only the style list, so these keep their text until they are set again.
        /// </summary>
        private string _temperatureLable = ResourceDictionaryManager.GetResource("Label_TemperatureProbe");

        public string TemperatureLable
        {
            get
            {
                return _temperatureLable;
            }
            set
            {
                SetProperty(ref _temperatureLable, value);
            }
        }

        private string _noiseLable = ResourceDictionaryManager.GetResource("Label_Noise");

        public string NoiseLable
        {
            get
            {
                return _noiseLable;
            }
            set
            {
                SetProperty(ref _noiseLable, value);
            }
        }

        private string _windSpeedLable = ResourceDictionaryManager.GetResource("Label_WindSpeed");

        public string WindSpeedLable
        {
            get
            {
                return _windSpeedLable;
            }
            set
            {
                SetProperty(ref _windSpeedLable, value);
            }
        }

        private string _windDirectionLable = ResourceDictionaryManager.GetResource("Label_WindDirection");

        public string WindDirectionLable
        {
            get
            {
                return _windDirectionLable;
            }
            set
            {
                SetProperty(ref _windDirectionLable, value);
            }
        }

        private string _airTemperatureLable = ResourceDictionaryManager.GetResource("Label_AirTemperature");

        public string AirTemperatureLable
        {
            get
            {
                return _airTemperatureLable;
            }
            set
            {
                SetProperty(ref _airTemperatureLable, value);
            }
        }

        private string _airPressureLable = ResourceDictionaryManager.GetResource("Label_AirPressure");

        public string AirPressureLable
        {
            get
            {
                return _airPressureLable;
            }
            set
            {
                SetProperty(ref _airPressureLable, value);
            }
        }

        private string _airHumiLable = ResourceDictionaryManager.GetResource("Label_AirHumi");

        public string AirHumiLable
        {
            get
            {
                return _airHumiLable;
            }
            set
            {
                SetProperty(ref _airHumiLable, value);
            }
        }

        private string _pm25Lable = ResourceDictionaryManager.GetResource("Label_PM25");

        public string PM25Lable
        {
            get
            {
                return _pm25Lable;
            }
            set
            {
                SetProperty(ref _pm25Lable, value);
            }
        }

        private string _pm10Lable = ResourceDictionaryManager.GetResource("Label_PM10");

        public string PM10Lable
        {
            get
            {
                return _pm10Lable;
            }
            set
            {
                SetProperty(ref _pm10Lable, value);
            }
        }

        private string _co2Lable = ResourceDictionaryManager.GetResource("Label_CO2");

        public string CO2Lable
        {
            get
            {
                return _co2Lable;
            }
            set
            {
                SetProperty(ref _co2Lable, value);
            }
        }

        #endregion

        /// <summary>
        /// 设置默认的regular
        /// </summary>
        public void SetRegular()
        {
            // Builds the default regular text only when Regular is blank. A loaded or already-set
            // value is never overwritten.
            List<EnvironmentDataItem> lists = new List<EnvironmentDataItem>();
            if (string.IsNullOrWhiteSpace(Regular))
            {
                lists = WeatherRTdataItems.SetRTDefault().ToList();
                StringBuilder str = new StringBuilder();
                // DisItems receives the whole default list, including items that are not selected.
                // The text below includes only selected items.
                DisItems = lists;
                // Each selected item adds "Name:Key" and a newline. For example, an item named N
                // with key $n adds "N:$n\n", in the order of the default list.
                foreach (var item in lists)
                {
                    if (item.IsSelected)
                    {
                        str.Append(item.Name);
                        str.Append(":");
                        str.Append(item.Key);
                        str.Append("\n");
                    }
                }
                Regular = str.ToString();
            }
        }

        public void SetRegular(List<EnvironmentDataItem> lists)
        {
            // A null or empty list is ignored and the previous Regular stays. That differs from
            // the parameterless overload, which fills in defaults.
            if (lists == null || lists.Count == 0)
            {
                return;
            }
            Regular = EnvironmentDataItem.BuildRegular(lists);
        }

        /// <summary>
        /// Builds the fixed default set of ten entries, one per data key, with standard units and
        /// zero compensation.
        /// </summary>
        public void initRegularContents()
        {
            RegularContents = new ObservableCollection<RegularContentItem>();
            string temperatureUnit = "℃";
            // The unit text here is always "℃", so when no probe unit is selected the index is 0.
            // A selected probe unit's Mvalue replaces that guess.
            int temperatureUnitIndex = (SelectedTempProbeUnit?.Mvalue) ?? (temperatureUnit.Contains('℉') || temperatureUnit.Contains('F') ? 1 : 0);


            // Only the probe temperature entry carries a displayBit, set to "1".
            RegularContents.Add(new RegularContentItem(Key: "$t", UnitIdx: temperatureUnitIndex, UnitStr: temperatureUnit, Compensation: 0.0, dataVs: null, displayBit: "1"));
            RegularContents.Add(new RegularContentItem(Key: "$n", UnitIdx: 0, UnitStr: "dB", Compensation: 0.0));
            RegularContents.Add(new RegularContentItem(Key: "$WS", UnitIdx: 0, UnitStr: "m/s", Compensation: 0.0));
            // The eight direction names are taken from resources in the language active now,
            // clockwise from north. The wind direction entry uses this list instead of a unit.
            List<string> dataVs = new List<string>() { ResourceDictionaryManager.GetResource("Wind_N"), ResourceDictionaryManager.GetResource("Wind_NE"), ResourceDictionaryManager.GetResource("Wind_E"), ResourceDictionaryManager.GetResource("Wind_SE"), ResourceDictionaryManager.GetResource("Wind_S"), ResourceDictionaryManager.GetResource("Wind_SW"), ResourceDictionaryManager.GetResource("Wind_W"), ResourceDictionaryManager.GetResource("Wind_NW") };
            RegularContents.Add(new RegularContentItem(Key: "$WD", UnitIdx: 0, UnitStr: "", Compensation: 0.0, dataVs: dataVs));
            RegularContents.Add(new RegularContentItem(Key: "$AT", UnitIdx: 0, UnitStr: "℃", Compensation: 0.0));
            RegularContents.Add(new RegularContentItem(Key: "$AP", UnitIdx: 0, UnitStr: "kPa", Compensation: 0.0));
            RegularContents.Add(new RegularContentItem(Key: "$AH", UnitIdx: 0, UnitStr: "%RH", Compensation: 0.0));
            RegularContents.Add(new RegularContentItem(Key: "$PM2.5", UnitIdx: 0, UnitStr: "μg/m³", Compensation: 0.0));
            RegularContents.Add(new RegularContentItem(Key: "$PM10", UnitIdx: 0, UnitStr: "μg/m³", Compensation: 0.0));
            RegularContents.Add(new RegularContentItem(Key: "$CO2", UnitIdx: 0, UnitStr: "ppm", Compensation: 0.0));
        }

        /// <summary>
        /// Rebuilds the entries from the given items, in their order. A null argument returns early
        /// and keeps the current RegularContents. Unknown keys are skipped, and a repeated key adds
        /// a second entry.
        /// </summary>
        public void initRegularContents(ObservableCollection<EnvironmentDataItem> items)
        {
            if (items == null)
            {
                return;
            }
            RegularContents = new ObservableCollection<RegularContentItem>();
            foreach (var item in items)
            {
                // When UnitList is present, UnitIndex must be a valid index into it. When UnitList
                // is null, unit is null and each case falls back to its default unit.
                string? unit = item.UnitList?[item.UnitIndex];
                switch (item.Key)
                {
                    case "$t":
                        // A blank unit falls back to "℃". The index is 1 for text containing ℉ or
                        // F (for example "°F"), and 0 otherwise, unless a probe unit is selected.
                        string temperatureUnit = string.IsNullOrWhiteSpace(unit) ? "℃" : unit;
                        int temperatureUnitIndex = (SelectedTempProbeUnit?.Mvalue) ?? (temperatureUnit.Contains('℉') || temperatureUnit.Contains('F') ? 1 : 0);
                        // Temperature is the only key that keeps the item's compensation and
                        // DisplayBit. The other keys always get 0.0 compensation.
                        RegularContents.Add(new RegularContentItem(Key: "$t", UnitIdx: temperatureUnitIndex, UnitStr: temperatureUnit, Compensation: item.Compensation, dataVs: null, displayBit: item.DisplayBit));
                        break;
                    case "$n":
                        // Noise ignores the item's unit and always uses "dB".
                        RegularContents.Add(new RegularContentItem(Key: "$n", UnitIdx: 0, UnitStr: "dB", Compensation: 0.0));
                        break;
                    case "$WS":
                        string windSpeedUnit = string.IsNullOrWhiteSpace(unit) ? "m/s" : unit;
                        // The wind-speed word for the level unit comes from resources, so it is
                        // compared in the current language.
                        string levelWord = ResourceDictionaryManager.GetResource("Level", "级");
                        // "m/s" maps to 0 and "km/h" to 1. The level word and any other text map
                        // to 2. For example, "mph" gives index 2 while the stored unit text stays
                        // "mph".
                        int windSpeedUnitIndex = windSpeedUnit switch
                        {
                            "m/s" => 0,
                            "km/h" => 1,
                            _ when windSpeedUnit == levelWord => 2,
                            _ => 2 //没有对应上就会使用级
                        };
                        RegularContents.Add(new RegularContentItem(Key: "$WS", UnitIdx: windSpeedUnitIndex, UnitStr: windSpeedUnit, Compensation: 0.0));
                        break;
                    case "$WD":
                        List<string> dataVs = new List<string>() { ResourceDictionaryManager.GetResource("Wind_N"), ResourceDictionaryManager.GetResource("Wind_NE"), ResourceDictionaryManager.GetResource("Wind_E"), ResourceDictionaryManager.GetResource("Wind_SE"), ResourceDictionaryManager.GetResource("Wind_S"), ResourceDictionaryManager.GetResource("Wind_SW"), ResourceDictionaryManager.GetResource("Wind_W"), ResourceDictionaryManager.GetResource("Wind_NW") };
                        RegularContents.Add(new RegularContentItem(Key: "$WD", UnitIdx: 0, UnitStr: "", Compensation: 0.0, dataVs: dataVs));
                        break;
                    case "$AT":
                        RegularContents.Add(new RegularContentItem(Key: "$AT", UnitIdx: 0, UnitStr: "℃", Compensation: 0.0));
                        break;
                    case "$AP":
                        string airPressureUnit = string.IsNullOrWhiteSpace(unit) ? "kPa" : unit;
                        // The match ignores case and surrounding spaces, for example " hPa " gives
                        // 6. Unknown text gives 0 (kPa) but keeps the original text as UnitStr.
                        int airPressureUnitIndex = airPressureUnit.Trim().ToLowerInvariant() switch
                        {
                            "kpa" => 0,
                            "bar" => 1,
                            "atm" => 2,
                            "mmhg" => 3,
                            "torr" => 4,
                            "kgf/c㎡" or "kgf/cm2" or "kgfcm2" => 5,
                            "hpa" => 6,
                            _ => 0
                        };
                        RegularContents.Add(new RegularContentItem(Key: "$AP", UnitIdx: airPressureUnitIndex, UnitStr: airPressureUnit, Compensation: 0.0));
                        break;
                    case "$AH":
                        RegularContents.Add(new RegularContentItem(Key: "$AH", UnitIdx: 0, UnitStr: "%RH", Compensation: 0.0));
                        break;
                    case "$PM2.5":
                        RegularContents.Add(new RegularContentItem(Key: "$PM2.5", UnitIdx: 0, UnitStr: "μg/m³", Compensation: 0.0));
                        break;
                    case "$PM10":
                        RegularContents.Add(new RegularContentItem(Key: "$PM10", UnitIdx: 0, UnitStr: "μg/m³", Compensation: 0.0));
                        break;
                    case "$CO2":
                        RegularContents.Add(new RegularContentItem(Key: "$CO2", UnitIdx: 0, UnitStr: "ppm", Compensation: 0.0));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 获取排列集合
        /// </summary>
        public void SetLayoutStyle()
        {
            // A fixed five-column layout. It is the same as style "1" in ConvertStyle except that
            // the vertical alignment is always CENTER. In every layout here the last numbers add
            // up to 100, for example 45 + 1 + 35 + 1 + 18.
            LayoutStyleList = new ObservableCollection<LayoutStyleItem>()
            {
                new LayoutStyleItem(1, LayoutAlignment.RIGHT.ToString(), LayoutAlignment.CENTER.ToString(), 45),
                new LayoutStyleItem(0, LayoutAlignment.CENTER.ToString(), LayoutAlignment.CENTER.ToString(), 1),
                new LayoutStyleItem(2, LayoutAlignment.LEFT.ToString(), LayoutAlignment.CENTER.ToString(), 35),
                new LayoutStyleItem(0, LayoutAlignment.CENTER.ToString(), LayoutAlignment.CENTER.ToString(), 1),
                new LayoutStyleItem(3, LayoutAlignment.LEFT.ToString(), LayoutAlignment.CENTER.ToString(), 18)
            };
        }

        /// <summary>
        /// Wraps the entries under the key "regularContents" and uses FormatType.None, not the
        /// Indented form the constructor uses.
        /// </summary>
        public string getRegularContents()
        {
            return iJsonConvert.SerializeObject(new Dictionary<string, object>() { { "regularContents", RegularContents } }, FormatType.None);
        }

        /// <summary>
        /// Rebuilds LayoutStyleList for the selected style and keeps the vertical alignment of the
        /// old layout's first item. SelectedStyle must be non-null.
        /// </summary>
        public void ConvertStyle()
        {
            string verticalAlign = "";
            // A null or empty old layout falls back to CENTER. Otherwise the first item's
            // alignment is carried over to every new item.
            if (LayoutStyleList == null)
            {
                verticalAlign = VertialAligment.CENTER.ToString();
            }
            else if (LayoutStyleList.Count > 0)
            {
                verticalAlign = LayoutStyleList[0].VerticalAlignment;
            }
            else
            {
                verticalAlign = VertialAligment.CENTER.ToString();
            }
            // The list is replaced before the switch, so an Svalue other than "1" to "4" leaves an
            // empty layout.
            LayoutStyleList = new ObservableCollection<LayoutStyleItem>() { };
            switch (SelectedStyle.Svalue)
            {
                case "1":
                    // Style "1" has five items with last numbers 45, 1, 35, 1 and 18. The width-1
                    // items with first number 0 sit between the others.
                    LayoutStyleItem layoutStyleItem1_1 = new LayoutStyleItem(1, LayoutAlignment.RIGHT.ToString(), verticalAlign, 45);
                    LayoutStyleItem layoutStyleItem1_2 = new LayoutStyleItem(0, LayoutAlignment.CENTER.ToString(), verticalAlign, 1);
                    LayoutStyleItem layoutStyleItem1_3 = new LayoutStyleItem(2, LayoutAlignment.LEFT.ToString(), verticalAlign, 35);
                    LayoutStyleItem layoutStyleItem1_4 = new LayoutStyleItem(0, LayoutAlignment.CENTER.ToString(), verticalAlign, 1);
                    LayoutStyleItem layoutStyleItem1_5 = new LayoutStyleItem(3, LayoutAlignment.LEFT.ToString(), verticalAlign, 18);
                    LayoutStyleList.Add(layoutStyleItem1_1);
                    LayoutStyleList.Add(layoutStyleItem1_2);
                    LayoutStyleList.Add(layoutStyleItem1_3);
                    LayoutStyleList.Add(layoutStyleItem1_4);
                    LayoutStyleList.Add(layoutStyleItem1_5);
                    break;
                case "2":
                    // Style "2" has three items with last numbers 50, 1 and 49, and the last item
                    // aligned LEFT.
                    LayoutStyleItem layoutStyleItem2_1 = new LayoutStyleItem(1, LayoutAlignment.RIGHT.ToString(), verticalAlign, 50);
                    LayoutStyleItem layoutStyleItem2_2 = new LayoutStyleItem(0, LayoutAlignment.CENTER.ToString(), verticalAlign, 1);
                    LayoutStyleItem layoutStyleItem2_3 = new LayoutStyleItem(4, LayoutAlignment.LEFT.ToString(), verticalAlign, 49);
                    LayoutStyleList.Add(layoutStyleItem2_1);
                    LayoutStyleList.Add(layoutStyleItem2_2);
                    LayoutStyleList.Add(layoutStyleItem2_3);
                    break;
                case "3":
                    // Style "3" matches style "2" except that its last item is aligned CENTER
                    // instead of LEFT.
                    LayoutStyleItem layoutStyleItem3_1 = new LayoutStyleItem(1, LayoutAlignment.RIGHT.ToString(), verticalAlign, 50);
                    LayoutStyleItem layoutStyleItem3_2 = new LayoutStyleItem(0, LayoutAlignment.CENTER.ToString(), verticalAlign, 1);
                    LayoutStyleItem layoutStyleItem3_3 = new LayoutStyleItem(4, LayoutAlignment.CENTER.ToString(), verticalAlign, 49);
                    LayoutStyleList.Add(layoutStyleItem3_1);
                    LayoutStyleList.Add(layoutStyleItem3_2);
                    LayoutStyleList.Add(layoutStyleItem3_3);
                    break;
                case "4":
                    // Style "4" has two items: a width-1 item with first number 0, then one of
                    // width 99 aligned LEFT.
                    LayoutStyleItem layoutStyleItem4_1 = new LayoutStyleItem(0, LayoutAlignment.CENTER.ToString(), verticalAlign, 1);
                    LayoutStyleItem layoutStyleItem4_2 = new LayoutStyleItem(2, LayoutAlignment.LEFT.ToString(), verticalAlign, 99);
                    LayoutStyleList.Add(layoutStyleItem4_1);
                    LayoutStyleList.Add(layoutStyleItem4_2);
                    break;
            }
        }
    }
}
