/*
 * Edits the properties of a JT analog clock widget and keeps its live preview and saved data in
 * step. OnSetWidgetData loads the widget's metadata into AnalogClockInfo and the bindable
 * properties while both change handlers are detached, then re-attaches them. After that, each view
 * model property change is copied into AnalogClockInfo or the widget, pushed to the matching
 * AnalogClockWidgetPreview and saved. Any change raised by the widget data itself is saved too.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.AnalogClockMedia;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using System.Windows.Media;

namespace Brireria.UI.Program.ViewModel.RightProperty.AnalogClock
{
    using AnalogClock = Brireria.Core.Program.Models.JsonModel.AnalogClockMedia.AnalogClock;

    public class AnalogClockPropertJtViewModel : AnalogClockPropertBaseViewModel
    {
        private bool _secondHandIsEnable;

        /// <summary>
        /// Stays transparent until InitViewData reads a colour that the converter accepts.
        /// </summary>
        private SolidColorBrush _backgroundColor = new SolidColorBrush(Colors.Transparent);

        /// <summary>
        /// Picks the first dial style as the default, so the list from GetDialStyleList must not be
        /// empty.
        /// </summary>
        public AnalogClockPropertJtViewModel()
        {
            IsJt = true;
            _dialStyleList = MemberValue.GetDialStyleList();
            _selectedDialStyle = _dialStyleList[0];
            PropertyChanged += ModelPropertyChanged;
        }

        /// <summary>
        /// Nothing happens without a selected widget and an analog clock preview for its Uuid. The
        /// listed UI-state names return without saving; every other property name, including ones
        /// not listed, reaches SaveWidgetData. Exceptions are logged and swallowed.
        /// </summary>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {

                if (SelectWidget == null)
                {
                    return;
                }
                var analogClockWidgetPreview = PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) as AnalogClockWidgetPreview;
                if (analogClockWidgetPreview == null) return;
                switch (e.PropertyName)
                {
                    case nameof(SelectedTimeZone):
                        UpdateTimeZone(analogClockWidgetPreview);
                        break;
                    case nameof(BackgroundColor):
                        SelectWidget.BackgroundColor = BackgroundColor.ToString();
                        analogClockWidgetPreview.SetBackgroundColor(SelectWidget.BackgroundColor);
                        break;
                    // A new dial replaces the background drawable, and the hand images are resent
                    // from the current hand drawables, all as paths under BackgroundImgPath joined
                    // with a backslash.
                    case nameof(SelectedDialStyle):
                        {
                            AnalogClockInfo.Background.Drawable = SelectedDialStyle.Svalue;
                            analogClockWidgetPreview.SetBackgroundImage(AnalogClock.BackgroundImgPath + "\\" + AnalogClockInfo.Background.Drawable);
                            analogClockWidgetPreview.SetClockHandImage(new AnalogClockHandImage
                            {
                                HourHandImg = AnalogClock.BackgroundImgPath + "\\" + AnalogClockInfo.HourHand.Drawable,
                                MinuteHandImg = AnalogClock.BackgroundImgPath + "\\" + AnalogClockInfo.MinuteHand.Drawable,
                                SecondHandImg = AnalogClock.BackgroundImgPath + "\\" + AnalogClockInfo.SecondHand.Drawable
                            });
                            break;
                        }
                    case nameof(SecondHandIsEnable):
                        AnalogClockInfo.SecondHand.IsEnable = SecondHandIsEnable;
                        analogClockWidgetPreview.SetSecondsEnable(SecondHandIsEnable);
                        break;
                    case nameof(IsDurationVisible):
                    case nameof(IsDurationEnabled):
                    case nameof(SelectWidget):
                    case nameof(SelectWidgetContainer):
                        return;
                }

                SaveWidgetData();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("AnalogClockPropertJtViewModel ModelPropertyChanged", ex);
            }
        }

        private void SelectWidgetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectWidget == null)
            {
                return;
            }
            SaveWidgetData();
        }

        /// <summary>
        /// Detaching first keeps the property assignments in InitViewData from triggering preview
        /// updates and saves. The -= before += stops handlers from being attached twice when this
        /// runs again.
        /// </summary>
        protected override void OnSetWidgetData(Core.Program.Model.Data.WidgetData widgetData)
        {
            if (widgetData == null)
            {
                return;
            }

            widgetData.PropertyChanged -= SelectWidgetPropertyChanged;
            PropertyChanged -= ModelPropertyChanged;

            WidgetOrderName = ResourceDictionaryManager.GetResource("AnalogClock_Text", null) + GetWidgetIndex();
            InitViewData();

            widgetData.PropertyChanged += SelectWidgetPropertyChanged;
            PropertyChanged += ModelPropertyChanged;
        }


        #region DialStyleList
        private ObservableCollection<MemberValue> _dialStyleList;
        public ObservableCollection<MemberValue> DialStyleList
        {
            get => _dialStyleList;
            set => SetProperty(ref _dialStyleList, value);
        }

        private MemberValue _selectedDialStyle;
        public MemberValue SelectedDialStyle
        {
            get => _selectedDialStyle;
            set => SetProperty(ref _selectedDialStyle, value);
        }

        /// <summary>
        /// Falls back to the first style when no entry's Svalue equals the stored drawable, such as
        /// a null or unknown value.
        /// </summary>
        MemberValue UpdateSelectedDialStyle(string dialStyle)
        {
            MemberValue select = DialStyleList.FirstOrDefault(x => x.Svalue == dialStyle);
            if (select != null)
            {
                return select;
            }
            return DialStyleList[0];

        }
        #endregion

        public bool SecondHandIsEnable
        {
            get => _secondHandIsEnable;
            set => SetProperty(ref _secondHandIsEnable, value);
        }

        public SolidColorBrush BackgroundColor
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }

        /// <summary>
        /// Returns early without a selected widget or metadata. Metadata that is already an
        /// AnalogClock is used directly; otherwise its text form is deserialized. If that yields
        /// null, AnalogClockInfo keeps its earlier value and the lines below read from it.
        /// </summary>
        private void InitViewData()
        {
            if (SelectWidget == null || SelectWidget.Metadata == null)
            {
                return;
            }
            //判断是否能强转成AnalogClock类型
            if (SelectWidget.Metadata is AnalogClock analogClock)
            {
                AnalogClockInfo = analogClock;
            }
            else
            {
                AnalogClock deserializeObject = iJsonConvert.DeserializeObject<AnalogClock>(SelectWidget.Metadata.ToString());
                if (deserializeObject != null)
                {
                    AnalogClockInfo = deserializeObject;
                    //更新为AnalogClock类型，：没有更新的话出现不同View使用同一个Widget的时候，总是转成AnalogClock，导致Image丢失
                    SelectWidget.Metadata = deserializeObject;
                }
            }
            SelectedTimeZone = InitTimeZone(AnalogClockInfo.TimeZone);
            // A missing second-hand flag counts as disabled.
            SecondHandIsEnable = AnalogClockInfo.SecondHand.IsEnable ?? false;
            // If the stored colour cannot be converted, the previous brush is kept.
            if (ConvertStringToSolidColorBrush(SelectWidget.BackgroundColor, out SolidColorBrush brush))
            {
                BackgroundColor = brush;
            }
            SelectedDialStyle = UpdateSelectedDialStyle(AnalogClockInfo.Background.Drawable);
        }
    }
}
