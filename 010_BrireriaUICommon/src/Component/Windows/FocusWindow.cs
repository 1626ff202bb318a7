using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brireria.UI.Common.Component.Windows
{
    /// <summary>
    /// 点击输入框以外的地方时让输入框失去键盘焦点的窗口，使输入框的失焦提交（LostFocus 绑定、校验）及时发生。
    /// </summary>
    public class FocusWindow : Window
    {
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (Keyboard.FocusedElement is not TextBoxBase and not PasswordBox)
            {
                return;
            }

            // A click inside any text input keeps the focus where the user put it.
            if (e.OriginalSource is TextBoxBase or PasswordBox
                || FindVisualAncestor<TextBoxBase>(e.OriginalSource as DependencyObject) != null
                || FindVisualAncestor<PasswordBox>(e.OriginalSource as DependencyObject) != null)
            {
                return;
            }

            // Moving focus to the window itself makes the text box lose keyboard and logical
            // focus.
            Focusable = true;
            Keyboard.Focus(this);
            FocusManager.SetFocusedElement(this, this);
        }

        /// <summary>
        /// The nearest ancestor of the given type, walking the visual tree (and the logical tree
        /// for elements outside it, such as text runs); null when there is none.
        /// </summary>
        protected static T? FindVisualAncestor<T>(DependencyObject? element) where T : DependencyObject
        {
            var current = element == null ? null : GetParent(element);
            while (current != null && current is not T)
            {
                current = GetParent(current);
            }

            return current as T;
        }

        private static DependencyObject? GetParent(DependencyObject element)
        {
            return element is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }
    }
}
