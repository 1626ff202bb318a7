/*
 * Attached to a TextBox, turns Enter into moving focus to the next control in tab order and then
 * clearing keyboard focus; the KeyDown handler is added on attach and removed on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Brireria.UI.Program.Models;

/// <summary>
/// 当TextBox获取焦点并按Enter键时，将焦点移到下一个控件，并取消当前TextBox的焦点
/// </summary>
public class EnterKeyTraversalBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.KeyDown += AssociatedObject_KeyDown;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
        base.OnDetaching();
    }

    private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Focus moves first so the TextBox hands focus to its successor; ClearFocus then
            // leaves no element with keyboard focus.
            var request = new TraversalRequest(FocusNavigationDirection.Next);
            (AssociatedObject as UIElement)?.MoveFocus(request);
            
            // 取消焦点
            Keyboard.ClearFocus();
            e.Handled = true;  // 阻止事件继续冒泡
        }
    }
}
