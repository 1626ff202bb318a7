/*
 * Backs the property panel for a count-up or count-down timer widget. It loads a TimerMedia model
 * from the selected widget's metadata into bindable properties. When those properties change, it
 * writes them back to the model, refreshes the widget's live preview and saves. OnSetWidgetData
 * detaches both change handlers, runs InitViewData, then reattaches them, so values pushed in
 * while loading are not treated as edits. UpdateRegular turns the fixed text and the
 * day/hour/minute/second checkboxes into a token pattern, and InitLine and InitRegular read that
 * pattern back into the checkboxes.
 */
using Config;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Program.qt.widgets;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.ViewModel.RightProperty.AnalogClock;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Media;
using Brireria.UI.Program.Helper;

namespace Brireria.UI.Program.ViewModel.RightProperty.TimerMedia
{
    using Brireria.Core.Program.Models.JsonModel.TimerMedia;

    public class TimerMediaPropertBaseViewModel : WidgetPropertyBaseViewModel
    {
        #region constants
        /// <summary>
        /// Placeholder tokens that UpdateRegular concatenates into the display pattern. $T marks
        /// the fixed text, $d/$H/$m/$s the values and $Ud/$UH/$Um/$Us their units. InitRegular
        /// searches for the value tokens to restore the checkboxes.
        /// </summary>
        private const string SOLIDTEXT = "$T";
        private const string DAY = "$d";
        private const string HOUR = "$H";
        private const string MINUTE = "$m";
        private const string SCEOND = "$s";
        /// <summary>
        /// HTML numeric entity for a non-breaking space. It goes between each value and its unit,
        /// and after every unit except seconds.
        /// </summary>
        private const string SPACE = "&#160;";
        private const string UNIT_D = "$Ud";
        private const string UNIT_H = "$UH";
        private const string UNIT_M = "$Um";
        private const string UNIT_S = "$Us";
        /// <summary>
        /// 模型
        /// </summary>
        private TimerMedia _timerMedia;
        #endregion

        #region

        private string _dateStr;

        private DateTime _date;

        private string _timeStr;

        private string _time;

        private bool _isDayChecked;

        private bool _isHourChecked;

        private bool _isMinuteChecked;

        private bool _isSecondChecked;


        private bool _isSingleRowChecked;

        private bool _isMultiLineChecked;

        private string _watchDialTextTip;
        /// <summary>
        /// Used here only to format WatchDialTextTip; TextLengthVerificationHelper makes the accept
        /// or reject decision.
        /// </summary>
        private const int InputMaxLength = 20;

        private string _watchDialText = string.Empty;

        private TextAttributesBaseViewModel _textFontDataContext;

        private SolidColorBrush _widgetBackground;

        #endregion

        /// <summary>
        /// The method of saving data to selected.
        /// </summary>

        private void SelectWidgetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every change on the selected WidgetData is saved. A Duration change is also pushed
            // to the live preview, using 10 when SelectWidget is null.
            switch (e.PropertyName)
            {
                case "Duration":
                    PreviewManager.Instance.GetWidgetPreview(SelectWidget?.Uuid.ToString())?.SetWidgetDuration(SelectWidget == null ? 10 : SelectWidget.Duration);
                    break;
                default:
                    break;
            }
            SaveWidgetData();
        }

        protected override void OnSetWidgetData(WidgetData widgetData)
        {
            if (widgetData == null)
            {
                return;
            }

            // Removing each handler before adding it keeps it attached at most once when the same
            // widget is set again.
            widgetData.PropertyChanged -= SelectWidgetPropertyChanged;
            PropertyChanged -= ModelPropertyChanged;
            // While this flag is true, TextFontPropertyChangedAction ignores callbacks. With
            // ModelPropertyChanged detached, the property sets inside InitViewData neither rewrite
            // the model nor trigger a save.
            IsLoadingTextPropertyInfo = true;
            // InitViewData reads SelectWidget, not the widgetData argument.
            InitViewData();
            widgetData.PropertyChanged += SelectWidgetPropertyChanged;
            PropertyChanged += ModelPropertyChanged;
            IsLoadingTextPropertyInfo = false;
        }

        /// <summary>
        /// 模型值的改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (SelectWidget == null)
                {
                    return;
                }

                // Edits apply only when the widget's preview is a TimerMediaWidgetPreview;
                // otherwise nothing is stored or saved.
                var preview = PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString());

                if (!(preview is TimerMediaWidgetPreview textContentPreview))
                {
                    return;
                }
                switch (e.PropertyName)
                {
                    // Date and Time are always stored together, and TargetDateTime is recomputed
                    // from both, so it reflects whichever one just changed.
                    case nameof(Date):
                    case nameof(Time):
                        TimerMedia.DateTime = Date;
                        TimerMedia.TimeStr = Time;
                        TimerMedia.TargetDateTime = TimerMedia.GetTargetDateTime(Date, Time);
                        textContentPreview.SetDataTimeStyle(Date, Time);
                        break;

                    // The fixed text is part of the pattern, so after the content is set the
                    // pattern is rebuilt and the display style reapplied.
                    case nameof(WatchDialText):
                        TimerMedia.FixedTextInfo.FixedText = WatchDialText;
                        textContentPreview.SetContent(WatchDialText);
                        UpdateRegular();
                        textContentPreview.SetDisplayStyle(TimerMedia.IsMultiLine, TimerMedia.RegularNew, TimerMedia.Regular, TimerMedia.Units);
                        break;

                    // Any unit or line-mode toggle rebuilds the pattern; UpdateRegular also
                    // recomputes the IsMultiLine value that SetDisplayStyle receives.
                    case nameof(IsHourChecked):
                    case nameof(IsDayChecked):
                    case nameof(IsMinuteChecked):
                    case nameof(IsSecondChecked):
                    case nameof(IsSingleRowChecked):
                    case nameof(IsMultiLineChecked):
                        UpdateRegular();
                        textContentPreview.SetDisplayStyle(TimerMedia.IsMultiLine, TimerMedia.RegularNew, TimerMedia.Regular, TimerMedia.Units);
                        break;

                    case nameof(WidgetBackground):
                        // SolidColorBrush.ToString yields the color as #AARRGGBB text, which is
                        // stored on the widget and passed to the preview.
                        SelectWidget.BackgroundColor = WidgetBackground.ToString();
                        textContentPreview.SetBackground(SelectWidget.BackgroundColor);
                        break;
                    // Selection and duration-visibility notifications return here, before reaching
                    // SaveWidgetData.
                    case "SelectWidget":
                    case "SelectWidgetContainer":
                    case "IsDurationVisible":
                    case "IsDurationEnabled":
                        return;
                    default:
                        break;
                }
                SaveWidgetData();
            }
            catch (Exception ex)
            {
                // Exceptions, such as those from a null TimerMedia, are logged and not rethrown,
                // and SaveWidgetData is skipped.
                NLogHelper.LogError("TimerMediaPropertBaseViewModel ModelPropertyChanged", ex);
            }
        }


        /// <summary>
        /// Builds the pattern from the current text and checkboxes. Example: text "Sale",
        /// multi-line on, Day and Hour checked gives "$T", a newline, then
        /// "$d&amp;#160;$Ud&amp;#160;$H&amp;#160;$UH&amp;#160;". With blank text and only Second
        /// checked, it gives "$s&amp;#160;$Us".
        /// </summary>
        private void UpdateRegular()
        {
            var regularNew = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(WatchDialText))
            {
                regularNew.Append(SOLIDTEXT);
            }
            // Multi-line requires all three of these: the multi-line option, non-blank text and at
            // least one checked unit. Otherwise no newline is written, even when multi-line is
            // checked.
            TimerMedia.IsMultiLine = IsMultiLineChecked && !string.IsNullOrWhiteSpace(WatchDialText) && (IsDayChecked || IsHourChecked || IsMinuteChecked || IsSecondChecked);
            if (TimerMedia.IsMultiLine)
            {
                regularNew.Append('\n');
            }
            if (IsDayChecked)
            {
                regularNew.Append(DAY).Append(SPACE).Append(UNIT_D).Append(SPACE);
            }
            if (IsHourChecked)
            {
                regularNew.Append(HOUR).Append(SPACE).Append(UNIT_H).Append(SPACE);
            }
            if (IsMinuteChecked)
            {
                regularNew.Append(MINUTE).Append(SPACE).Append(UNIT_M).Append(SPACE);
            }
            if (IsSecondChecked)
            {
                regularNew.Append(SCEOND).Append(SPACE).Append(UNIT_S);
            }
            TimerMedia.RegularNew = regularNew.ToString();
            // After a rebuild, Regular and RegularNew always hold the same string.
            TimerMedia.Regular = TimerMedia.RegularNew;
        }

        /// <summary>
        /// Called by TextFontDataContext (wired up in UpdateTextInfo) after a font attribute
        /// changes. It passes the model's FixedTextInfo.TextInfo to the preview's font style and
        /// saves.
        /// </summary>
        private void TextFontPropertyChangedAction()
        {
            // Ignores callbacks raised while OnSetWidgetData is loading the panel.
            if (IsLoadingTextPropertyInfo)
            {
                return;
            }
            if (SelectWidget == null)
            {
                return;
            }
            var preview = PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString());
            if (!(preview is TimerMediaWidgetPreview textContentPreview))
            {
                return;
            }
            textContentPreview.SetFontStyle(TimerMedia.FixedTextInfo.TextInfo);
            SaveWidgetData();
        }

        #region Properties

        /// <summary>
        /// 模型
        /// </summary>
        public TimerMedia TimerMedia
        {
            get { return _timerMedia; }
            set
            {
                SetProperty(ref _timerMedia, value);
            }
        }

        /// <summary>
        /// 日期标题
        /// </summary>
        public string DateStr
        {
            get { return _dateStr; }
            set
            {
                SetProperty(ref _dateStr, value);
            }
        }
        /// <summary>
        /// 日期
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
            set
            {
                SetProperty(ref _date, value);
            }
        }

        /// <summary>
        /// 时间标题
        /// </summary>
        public string TimeStr
        {
            get { return _timeStr; }
            set
            {
                SetProperty(ref _timeStr, value);
            }
        }

        /// <summary>
        /// 计时器 时间
        /// </summary>
        public string Time
        {
            get { return _time; }
            set
            {
                SetProperty(ref _time, value);
            }
        }

        /// <summary>
        /// Copies the model's date and time into the panel and picks labels by timer kind: end
        /// date/time for COUNT_DOWN, start date/time for any other value. The widget's display name
        /// is the matching resource text followed by GetWidgetIndex().
        /// </summary>
        private void UpdateDateTime()
        {
            // ModelPropertyChanged is detached during loading, so these sets do not recompute
            // TargetDateTime or save.
            Date = TimerMedia.DateTime;
            Time = TimerMedia.TimeStr;
            if (TimerMedia.CountdownType == CountdownType.COUNT_DOWN)
            {
                {
                    DateStr = ResourceDictionaryManager.GetResource("TimerMedia_EndDate");
                    TimeStr = ResourceDictionaryManager.GetResource("TimerMedia_EndTime");
                    WidgetOrderName = ResourceDictionaryManager.GetResource("PlayList_Edit_Timer_CountDown") + GetWidgetIndex();
                }
            }
            else
            {
                {
                    DateStr = ResourceDictionaryManager.GetResource("TimerMedia_StartDate");
                    TimeStr = ResourceDictionaryManager.GetResource("TimerMedia_StartTime");
                    WidgetOrderName = ResourceDictionaryManager.GetResource("PlayList_Edit_Timer_CountUp") + GetWidgetIndex();
                }
            }
        }

        /// <summary>
        /// 是否显示“$d $Ud”
        /// </summary>
        public bool IsDayChecked
        {
            get { return _isDayChecked; }
            set
            {
                SetProperty(ref _isDayChecked, value);
            }
        }

        /// <summary>
        /// 是否显示“$H $UH”
        /// </summary>
        public bool IsHourChecked
        {
            get { return _isHourChecked; }
            set
            {
                SetProperty(ref _isHourChecked, value);
            }
        }

        /// <summary>
        /// 是否显示“$m $Um”
        /// </summary>
        public bool IsMinuteChecked
        {
            get { return _isMinuteChecked; }
            set
            {
                SetProperty(ref _isMinuteChecked, value);
            }
        }

        /// <summary>
        /// 是否显示“$s $Us”
        /// </summary>
        public bool IsSecondChecked
        {
            get { return _isSecondChecked; }
            set
            {
                SetProperty(ref _isSecondChecked, value);
            }
        }

        /// <summary>
        /// Restores the four unit checkboxes by searching RegularNew for each value token. A unit
        /// token such as $Ud does not contain $d, so only the value tokens decide the result.
        /// </summary>
        private void InitRegular()
        {
            var regular = TimerMedia.RegularNew;
            IsDayChecked = regular.Contains(DAY);
            IsHourChecked = regular.Contains(HOUR);
            IsMinuteChecked = regular.Contains(MINUTE);
            IsSecondChecked = regular.Contains(SCEOND);
        }


        /// <summary>
        /// 单选组
        /// </summary>
        public string LineRadioGroupName { get; set; }

        /// <summary>
        /// 是否单行显示
        /// </summary>
        public bool IsSingleRowChecked
        {
            get { return _isSingleRowChecked; }
            set
            {
                SetProperty(ref _isSingleRowChecked, value);
            }
        }

        /// <summary>
        /// 是否多行显示
        /// </summary>
        public bool IsMultiLineChecked
        {
            get { return _isMultiLineChecked; }
            set
            {
                SetProperty(ref _isMultiLineChecked, value);
            }
        }

        /// <summary>
        /// Mirrors the IsMultiLine rule in UpdateRegular. The panel shows multi-line only when the
        /// pattern contains a newline and the fixed text is not blank, and the two options always
        /// hold opposite values.
        /// </summary>
        private void InitLine()
        {
            var rgular = TimerMedia.RegularNew;
            IsSingleRowChecked = !rgular.Contains('\n') || string.IsNullOrWhiteSpace(TimerMedia.FixedTextInfo.FixedText);
            IsMultiLineChecked = !IsSingleRowChecked;
        }


        public string WatchDialTextTip
        {
            get { return _watchDialTextTip; }
            set { SetProperty(ref _watchDialTextTip, value); }
        }

        /// <summary>
        /// 表盘文字
        /// </summary>
        public string WatchDialText
        {
            get { return _watchDialText; }
            set
            {
                // The helper compares the old and new text. On rejection the setter returns early
                // and leaves both text and tip unchanged; on success the tip shows the count, e.g.
                // 7 characters gives "7/20".
                if (!TextLengthVerificationHelper.VerifyTextLength(_watchDialText, value, out int characterCount))
                {
                    return;
                }
                SetProperty(ref _watchDialText, value);
                WatchDialTextTip = $"{characterCount}/{InputMaxLength}";
            }
        }

        /// <summary>
        /// 文时间字体 VM
        /// </summary>
        public TextAttributesBaseViewModel TextFontDataContext
        {
            get { return _textFontDataContext; }
            set { SetProperty(ref _textFontDataContext, value); }
        }

        /// <summary>
        /// 文本属性是否正在加载
        /// </summary>
        private bool IsLoadingTextPropertyInfo { get; set; }

        private void UpdateTextInfo()
        {
            // Created only on the first load and reused afterwards, so later widgets only rebind
            // TextPropertyInfo and keep the same callback.
            TextFontDataContext ??= new TextAttributesBaseViewModel { PropertyChangedAction = TextFontPropertyChangedAction };
            TextFontDataContext.TextPropertyInfo = TimerMedia.FixedTextInfo.TextInfo;
            // Sets the model's TextInfo from the fixed-text font, so both model fields carry the
            // same font.
            TimerMedia.TextInfo = TimerMedia.FixedTextInfo.TextInfo;
            // Null fixed text becomes empty. The value goes through the WatchDialText setter, so
            // the length check and tip update also apply to loaded text.
            WatchDialText = TimerMedia.FixedTextInfo.FixedText ?? string.Empty;
        }


        /// <summary>
        /// 背景
        /// </summary>
        public SolidColorBrush WidgetBackground
        {
            get { return _widgetBackground; }
            set { SetProperty(ref _widgetBackground, value); }
        }

        private void InitBackground()
        {
            if (SelectWidget == null)
            {
                return;
            }
            // Converts the widget's stored color string into the brush bound to the background
            // picker.
            AnalogClockPropertBaseViewModel.ConvertStringToSolidColorBrush(SelectWidget.BackgroundColor, out var backgoundColor);
            WidgetBackground = backgoundColor;
        }

        /// <summary>
        /// Returns early when there is no widget or metadata. Otherwise it chooses the model first,
        /// then fills the panel from it in this order: labels and date/time, font and text, line
        /// mode, unit checkboxes, background.
        /// </summary>
        private void InitViewData()
        {
            if (SelectWidget == null || SelectWidget.Metadata == null)
            {
                return;
            }
            // Metadata is either already a typed TimerMedia or is parsed as JSON from its
            // ToString. A successful parse is written back to Metadata, so later loads take the
            // typed branch.
            if (SelectWidget.Metadata is TimerMedia timerMedia)
            {
                TimerMedia = timerMedia;
            }
            else
            {
                var model = iJsonConvert.DeserializeObject<TimerMedia>(SelectWidget.Metadata.ToString());
                if (model != null)
                {
                    TimerMedia = model;
                    SelectWidget.Metadata = model;
                }
            }
            UpdateDateTime();
            UpdateTextInfo();
            InitLine();
            InitRegular();
            InitBackground();
        }

        #endregion

        /// <summary>
        /// Refreshes only the date and time labels for the current language; WidgetOrderName is not
        /// recomputed here.
        /// </summary>
        private void OnLanguageChanged(object s, Config.LanguageType e)
        {
            if (TimerMedia.CountdownType == CountdownType.COUNT_DOWN)
            {
                DateStr = ResourceDictionaryManager.GetResource("TimerMedia_EndDate");
                TimeStr = ResourceDictionaryManager.GetResource("TimerMedia_EndTime");
            }
            else
            {
                DateStr = ResourceDictionaryManager.GetResource("TimerMedia_StartDate");
                TimeStr = ResourceDictionaryManager.GetResource("TimerMedia_StartTime");
            }
        }
    }
}
