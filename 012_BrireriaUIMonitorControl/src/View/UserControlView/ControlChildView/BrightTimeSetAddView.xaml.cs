/*
 * Lets the user choose how a brightness time setting repeats and shows the input panels for that
 * choice. The control creates its own BrightTimeSetAddVM and binds it as DataContext. Each change
 * of the repeat-type combo box clears the end date and then shows the panels for the selected
 * index. For the week and month modes it also calls VaildWeekDay or VaildMonthDay on the
 * view-model's RepeatModeInfo.
 */
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// BrightTimeSetAddView.xaml 的交互逻辑
    /// </summary>
    public partial class BrightTimeSetAddView : UserControl
    {

        /// <summary>
        /// Created inline, so it exists before the constructor binds it; assigning another instance
        /// later leaves DataContext on the first one.
        /// </summary>
        public BrightTimeSetAddVM BrightTimeSetAddVM { get; set; } = new BrightTimeSetAddVM();
        public BrightTimeSetAddView()
        {
            InitializeComponent();
            this.DataContext = BrightTimeSetAddVM;
        }
        /// <summary>
        /// 设置选择方式
        /// </summary>
        private void comboBox_Retype_SelectedChanged(object sender, SelectionChangedEventArgs e)
        {
            // The end date is reset on every mode change, so a value picked under one repeat type
            // never carries into another.
            datePickerEnd.SelectedDate = null;
            // Index 0 shows only the execution-date panel, 1 the effective-date panel, 2 adds the
            // week panel and 3 the month panel; -1 or any other index leaves the panels as they
            // were.
            switch (comboBox_Retype.SelectedIndex)
            {
                case 0: // select_ExecutionDate
                    this.stackPanel_EffectiveDate.Visibility = Visibility.Collapsed;
                    this.stackPanel_Week.Visibility = Visibility.Collapsed;
                    this.stackPanel_Month.Visibility = Visibility.Collapsed;
                    this.stackPanel_ExecutionDate.Visibility = Visibility.Visible;
                    break;
                case 1: // select_Everyday
                    this.stackPanel_EffectiveDate.Visibility = Visibility.Visible;
                    this.stackPanel_Week.Visibility = Visibility.Collapsed;
                    this.stackPanel_Month.Visibility = Visibility.Collapsed;
                    this.stackPanel_ExecutionDate.Visibility = Visibility.Collapsed;
                    break;
                case 2: // selsct_Week
                    this.stackPanel_EffectiveDate.Visibility = Visibility.Visible;
                    this.stackPanel_Week.Visibility = Visibility.Visible;
                    this.stackPanel_Month.Visibility = Visibility.Collapsed;
                    this.stackPanel_ExecutionDate.Visibility = Visibility.Collapsed;
                    BrightTimeSetAddVM?.RepeatModeInfo?.VaildWeekDay();
                    break;
                case 3: // select_Month
                    this.stackPanel_EffectiveDate.Visibility = Visibility.Visible;
                    this.stackPanel_Week.Visibility = Visibility.Collapsed;
                    this.stackPanel_Month.Visibility = Visibility.Visible;
                    this.stackPanel_ExecutionDate.Visibility = Visibility.Collapsed;
                    BrightTimeSetAddVM?.RepeatModeInfo?.VaildMonthDay();
                    break;
            }
        }
    }
}
