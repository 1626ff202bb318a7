/*
 * Extends the WPF DatePicker so the text box shows SelectedDate as formatted by
 * DateTimeToDateConverter, and tracks the Sunday-to-Saturday week containing that date in
 * StartDate and EndData. The week range is written to two extra template text boxes through
 * DateTimeToStringConverter. OnApplyTemplate caches the template parts and hooks the popup and the
 * Text property listener. The popup open and close events and changes to Text or SelectedDate all
 * lead into UpdateDateFormat, and the _isUpdatingText flag keeps its own text writes from feeding
 * back into it. The Loaded and Unloaded handlers reattach and detach the Text listener as the
 * control enters and leaves the tree.
 */
using Brireria.UI.Common.Component.Buttons;
using Brireria.UI.Common.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brireria.UI.Common.Component.Controls
{
    public class CustomDatePicker : DatePicker
    {
        public CustomDatePicker() : base()
        {
            // Assigned as a local value so the template can bind a "today" button to it. The
            // command sets today's date and closes the popup.
            GoToTodayCommand = new RelayCommand(t => GoToToday_Click(t));
            Loaded += CustomDatePicker_Loaded;
            Unloaded += CustomDatePicker_Unloaded;
        }

        private void CustomDatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            if (_textDescriptor != null)
            {
                // Removing before adding keeps a reload from registering the same handler twice.
                // Nothing is added until OnApplyTemplate has created the descriptor.
                _textDescriptor.RemoveValueChanged(this, OnTextPropertyChanged);
                _textDescriptor.AddValueChanged(this, OnTextPropertyChanged);
            }
        }

        private void CustomDatePicker_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_textDescriptor != null)
            {
                // Detaches the Text listener while the control is out of the tree. Loaded adds it
                // back if the control returns.
                _textDescriptor.RemoveValueChanged(this, OnTextPropertyChanged);
            }
        }

        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        /// <summary>
        /// End of the selected week, always six days after StartDate when set by
        /// OnSelectedDateChanged.
        /// </summary>
        public DateTime EndData
        {
            get { return (DateTime)GetValue(EndDataProperty); }
            set { SetValue(EndDataProperty, value); }
        }

        public Style CustomCalendarStyle
        {
            get { return (Style)GetValue(CustomCalendarStyleProperty); }
            set { SetValue(CustomCalendarStyleProperty, value); }
        }

        /// <summary>
        /// DateTime.Now here is read once, when the static field is initialized, so both date
        /// defaults are the moment the type was first used and not the moment an instance is
        /// created.
        /// </summary>
        public static readonly DependencyProperty StartDateProperty =
            DependencyProperty.Register(
                "StartDate",
                typeof(DateTime),
                typeof(CustomDatePicker),
                    new PropertyMetadata(DateTime.Now));

        public static readonly DependencyProperty EndDataProperty =
            DependencyProperty.Register(
                "EndData",
                typeof(DateTime),
                typeof(CustomDatePicker),
                    new PropertyMetadata(DateTime.Now));

        public static readonly DependencyProperty CustomCalendarStyleProperty =
            DependencyProperty.Register(
                "CustomCalendarStyle",
                typeof(Style), typeof(CustomDatePicker),
                    new FrameworkPropertyMetadata(null, null));

        /// <summary>
        /// True only while UpdateDateFormat is writing Text. OnTextPropertyChanged and
        /// UpdateDateFormat both return early while it is set.
        /// </summary>
        private bool _isUpdatingText = false;
        private static readonly DateTimeToDateConverter _dateConverter = new DateTimeToDateConverter();
        private static readonly DateTimeToStringConverter _weekRangeConverter = new DateTimeToStringConverter();
        private DependencyPropertyDescriptor _textDescriptor;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhooks the previous popup before the template parts are looked up again, so a
            // reapplied template leaves no handlers on the old popup.
            if (popup != null)
            {
                popup.Opened -= Popup_Opened;
                popup.Closed -= Popup_Closed;
            }
            
            // Any part missing from the template is null. Every method that uses these fields
            // checks for null first.
            popup = GetTemplateChild("PART_Popup") as Popup;
            textBox = GetTemplateChild("PART_TextBox") as DatePickerTextBox;
            textBoxStart = GetTemplateChild("PART_TextBoxStart") as DatePickerTextBox;
            textBoxEnd = GetTemplateChild("PART_TextBoxEnd") as DatePickerTextBox;

            if (popup != null)
            {
                popup.Opened += Popup_Opened;
                popup.Closed += Popup_Closed;
            }

            if (_textDescriptor != null)
            {
                _textDescriptor.RemoveValueChanged(this, OnTextPropertyChanged);
            }
            // Listening through the descriptor catches every change to DatePicker.Text, including
            // ones the base control makes itself.
            _textDescriptor = DependencyPropertyDescriptor.FromProperty(DatePicker.TextProperty, typeof(DatePicker));
            if (_textDescriptor != null)
            {
                _textDescriptor.AddValueChanged(this, OnTextPropertyChanged);
            }

            // On the UI thread the text is formatted at once. Otherwise the work is queued at
            // Loaded priority and skipped if no text box was found.
            if (Dispatcher != null && Dispatcher.CheckAccess())
            {
                UpdateDateFormat();
                RefreshWeekRangeDisplay();
            }
            else if (Dispatcher != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (textBox != null)
                    {
                        UpdateDateFormat();
                        RefreshWeekRangeDisplay();
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            
            // The week range text depends on formatting, so it is redrawn when Language changes.
            // The conversion uses the current culture.
            if (e.Property == FrameworkElement.LanguageProperty)
            {
                RefreshWeekRangeDisplay();
            }
        }

        private void RefreshWeekRangeDisplay()
        {
            if (textBoxStart == null || textBoxEnd == null)
            {
                return;
            }

            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // An empty or null conversion result leaves the previous text in place instead of
            // clearing the box.
            var startText = _weekRangeConverter.Convert(StartDate, typeof(string), null, culture) as string;
            if (startText != null && !string.IsNullOrEmpty(startText))
            {
                textBoxStart.Text = startText;
            }
            
            var endText = _weekRangeConverter.Convert(EndData, typeof(string), null, culture) as string;
            if (endText != null && !string.IsNullOrEmpty(endText))
            {
                textBoxEnd.Text = endText;
            }
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            ScheduleUpdateDateFormat();
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            ScheduleUpdateDateFormat();
        }

        /// <summary>
        /// Deferred to Loaded priority so the reformat runs after the popup event and the pending
        /// layout and input work, and not inside the event handler.
        /// </summary>
        private void ScheduleUpdateDateFormat()
        {
            if (Dispatcher == null)
            {
                return;
            }
            
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (textBox != null)
                {
                    UpdateDateFormat();
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void OnTextPropertyChanged(object sender, EventArgs e)
        {
            if (_isUpdatingText) return;
            
            // Text changes while no date is selected are left alone, so partial user input is not
            // overwritten.
            if (SelectedDate.HasValue)
            {
                UpdateDateFormat();
            }
        }

        private void UpdateDateFormat()
        {
            if (_isUpdatingText) return;
            
            if (SelectedDate.HasValue && textBox != null)
            {
                string formattedText = (string)_dateConverter.Convert(SelectedDate.Value, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                if (!string.IsNullOrEmpty(formattedText))
                {
                    var currentText = Text ?? "";
                    if (currentText != formattedText)
                    {
                        // The text is rewritten only when it differs and contains "/", is empty,
                        // or has no "-". Text that contains "-" but no "/" is kept even when it
                        // differs from the formatted value.
                        if (currentText.Contains("/") || string.IsNullOrEmpty(currentText) || !currentText.Contains("-"))
                        {
                            _isUpdatingText = true;
                            try
                            {
                                // SetCurrentValue changes the value without replacing any binding
                                // on Text. Both the DatePicker and its inner text box are set so
                                // they show the same string. The finally block clears the flag
                                // even if a set throws.
                                SetCurrentValue(DatePicker.TextProperty, formattedText);
                                textBox.SetCurrentValue(TextBox.TextProperty, formattedText);
                            }
                            finally
                            {
                                _isUpdatingText = false;
                            }
                        }
                    }
                }
            }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            
            if (Dispatcher != null && Dispatcher.CheckAccess())
            {
                UpdateDateFormat();
            }
            else if (Dispatcher != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (textBox != null)
                    {
                        UpdateDateFormat();
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
            
            // For example, a Wednesday has DayOfWeek 3, so the list starts three days earlier on
            // Sunday and runs through Saturday. A null date gives null, and the week fields keep
            // their old values.
            var list = GetCurrentWeekDaysFromSundayToSaturday(SelectedDate);
            if (list == null || list.Count < 7)
            {
                return;
            }
            
            StartDate = list[0];
            EndData = list[6];
            RefreshWeekRangeDisplay();
        }

        public ICommand GoToTodayCommand
        {
            get { return (ICommand)GetValue(GoToTodayCommandProperty); }
            set { SetValue(GoToTodayCommandProperty, value); }
        }

        public static readonly DependencyProperty GoToTodayCommandProperty =
            DependencyProperty.Register(
                "GoToTodayCommand", typeof(ICommand), typeof(CustomDatePicker),
                    new PropertyMetadata(null));

        private void GoToToday_Click(object obj)
        {
            // DateTime.Now keeps the time of day in SelectedDate. The popup is closed directly
            // because setting the date alone does not close it here.
            SelectedDate = DateTime.Now;
            ClosePopup();
        }

        protected void ClosePopup()
        {
            if (popup != null && popup.IsOpen)
                popup.IsOpen = false;
        }

        public static List<DateTime> GetCurrentWeekDaysFromSundayToSaturday(DateTime? day)
        {
            // DateTime.MinValue is treated as no date. A null day compares unequal here and is
            // caught by the next check instead, because its DayOfWeek is null.
            if (day == default(DateTime))
            {
                return null;
            }
            var dayInt = (int?)day?.DayOfWeek;
            // Only a null day gives a null dayInt. Sunday is 0, which is not equal to a null int?,
            // so Sunday passes.
            if (dayInt == default(int?))
            {
                return null;
            }

            DateTime? result;
            try
            {
                // Steps back to Sunday. If that falls before DateTime.MinValue, AddDays throws and
                // the method returns null.
                result = day?.AddDays(-dayInt.Value);
            }
            catch (Exception)
            {
                return null;
            }

            if (result == default(DateTime?)) return null;

            List<DateTime> list = new List<DateTime>();
            for (var i = 0; i < 7; i++)
            {
                DateTime? t = result?.AddDays(i);
                if (t == default(DateTime?))
                {
                    return null;
                }
                list.Add(t.Value);
            }

            return list;
        }
        /// <summary>
        /// Public, and set only by OnApplyTemplate. UpdateDateFormat writes nothing while it is
        /// null.
        /// </summary>
        public DatePickerTextBox textBox;
        private DatePickerTextBox textBoxStart;
        private DatePickerTextBox textBoxEnd;
        private Popup popup;
        ImageButton goToday = new ImageButton();
    }
}
