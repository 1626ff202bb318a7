/*
 * Provides an attached property that makes Enter move keyboard focus to the next element in tab
 * order, as Tab does. Setting IsEnabled to true on a UIElement subscribes one shared static
 * PreviewKeyDown handler, and setting it to false removes that handler. The handler runs in the
 * tunnelling preview phase and marks Enter as handled, so neither the element nor its children
 * receive the Enter KeyDown.
 */
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Common.Helper
{
    public static class EnterKeyNavigation
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(EnterKeyNavigation),
                new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A target that is not a UIElement stores the value but never gets a handler.
            if (d is UIElement uiElement)
            {
                if ((bool)e.NewValue)
                {
                    uiElement.PreviewKeyDown += OnPreviewKeyDown;
                }
                else
                {
                    uiElement.PreviewKeyDown -= OnPreviewKeyDown;
                }
            }
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Traversal starts from sender, which is the element carrying the attached
                // property and not necessarily the focused child.
                MoveFocus(sender as UIElement, FocusNavigationDirection.Next);

                // 标记事件已处理，防止系统原来的（或会被TabIndex干扰的）逻辑继续执行
                e.Handled = true;
            }
        }

        private static void MoveFocus(UIElement currentElement, FocusNavigationDirection direction)
        {
            if (currentElement != null)
            {
                // 构建一个焦点移动请求：向前(Previous) 或向后(Next)
                var request = new TraversalRequest(direction);

                // WPF 会自动查找下一个可聚焦的元素
                currentElement.MoveFocus(request);
            }
        }
    }
}
