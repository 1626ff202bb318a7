/*
 * An editable ComboBox. Each time its drop-down opens, it records the time and then, once
 * containers exist, hooks every generated item. A mouse-up within 300 ms of opening is swallowed,
 * and a left-button press on an item selects it and closes the list at once. Focus changes on the
 * inner text box are reported through InputFocusedCommand, and the box can select all of its text
 * on focus. Typed text is copied into Text.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Common.View;

public partial class EditComboBox : ComboBox
{
    /// <summary>
    /// Defaults to true, so the text is selected on focus unless this is turned off.
    /// </summary>
    public static readonly DependencyProperty IsFocusedSelectedAllProperty =
        DependencyProperty.Register(nameof(IsFocusedSelectedAll), typeof(bool), typeof(EditComboBox), new PropertyMetadata(true));

    public bool IsFocusedSelectedAll
    {
        get { return (bool)GetValue(IsFocusedSelectedAllProperty); }
        set { SetValue(IsFocusedSelectedAllProperty, value); }
    }

    /// <summary>
    /// 输入框焦点状态改变命令
    /// </summary>
    public static readonly DependencyProperty InputFocusedCommandProperty =
        DependencyProperty.Register(nameof(InputFocusedCommand), typeof(ICommand), typeof(EditComboBox));

    public ICommand InputFocusedCommand
    {
        get { return (ICommand)GetValue(InputFocusedCommandProperty); }
        set { SetValue(InputFocusedCommandProperty, value); }
    }

    public EditComboBox()
    {
        InitializeComponent();
        // 订阅下拉菜单打开事件
        DropDownOpened += EditComboBox_DropDownOpened;
    }

    /// <summary>
    /// This is compared against the current time in ComboBoxItem_PreviewMouseUp. It uses local
    /// clock time, so a clock change while the list is open can shift the window.
    /// </summary>
    private System.DateTime _dropDownOpenedTime;
    private const int ClickDelayMs = 300; // 300毫秒的延迟时间

    private void EditComboBox_DropDownOpened(object sender, System.EventArgs e)
    {
        _dropDownOpenedTime = System.DateTime.Now;
        // 在UI线程上获取所有ComboBoxItem容器
        Dispatcher.BeginInvoke(() =>
        {
            // The list may have closed before this queued work runs at Loaded priority. In that
            // case no handlers are attached.
            if (!IsDropDownOpen)
                return;
            // ContainerFromItem returns null for items whose container has not been generated, so
            // those items get no handlers on this opening.
            var items = ItemContainerGenerator.Items
                .Cast<object>()
                .Select(item => ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem)
                .Where(item => item != null)
                .ToList();

            foreach (var item in items)
            {
                if (item == null)
                {
                    continue;
                }

                // This runs on every opening, so removing each handler first keeps exactly one
                // subscription per container.
                item.PreviewMouseUp -= ComboBoxItem_PreviewMouseUp; // 先移除以防重复订阅
                item.MouseLeftButtonDown -= ComboBoxItem_MouseLeftButtonDown; // 先移除以防重复订阅
                item.PreviewMouseUp += ComboBoxItem_PreviewMouseUp;
                item.MouseLeftButtonDown += ComboBoxItem_MouseLeftButtonDown;
            }
        }, System.Windows.Threading.DispatcherPriority.Loaded);
    }


    /// <summary>
    /// For example, if the list opened at time t, a mouse-up at t+120 ms gives 120 &lt; 300 and is
    /// marked handled, while a mouse-up at t+350 ms passes through normally.
    /// </summary>
    private void ComboBoxItem_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        // 检查点击是否发生在菜单打开后的指定时间之内
        if ((System.DateTime.Now - _dropDownOpenedTime).TotalMilliseconds < ClickDelayMs)
        {
            // 如果是，则标记事件为已处理，并且不进行任何操作
            e.Handled = true;
        }
    }

    /// <summary>
    /// The selection is set to the container's DataContext rather than waiting for the normal click
    /// handling, and marking the event handled stops that handling from running as well.
    /// </summary>
    private void ComboBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is ComboBoxItem item)
        {
            // 立即设置选中项
            SelectedItem = item.DataContext;
            // 立即关闭下拉菜单
            IsDropDownOpen = false;
            // 标记事件为已处理，防止其他事件的连锁反应
            e.Handled = true;
        }
    }

    private void Txt_OnGotFocus(object sender, RoutedEventArgs e)
    {
        // The command receives true here and false on lost focus. A null command is skipped.
        InputFocusedCommand?.Execute(true);

        if (IsFocusedSelectedAll)
        {
            var txt = sender as TextBox;
            // Select-all is queued on the dispatcher, so it runs after the current focus event has
            // finished instead of inside it.
            txt?.Dispatcher.BeginInvoke(() =>
            {
                txt.SelectAll();
            });
        }
    }

    private void Txt_OnLostFocus(object sender, RoutedEventArgs e)
    {
        InputFocusedCommand?.Execute(false);
    }

    private void Txt_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // Text becomes null if the sender is not a TextBox.
        Text = (sender as TextBox)?.Text;
    }
}
