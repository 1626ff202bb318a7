using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Common.Component.Menus
{
    /// <summary>
    /// 顶层菜单项：带子菜单时点击也发 Click（由调用方切换 IsChecked 与 IsSubmenuOpen），
    /// 子菜单关闭时自动取消选中。
    /// </summary>
    public class TopMenuItem : MenuItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A plain top-level header opens its submenu on mouse down and never raises Click;
            // here the click goes to the caller, who decides whether the submenu opens.
            if (Role == MenuItemRole.TopLevelHeader && HasItems && IsClickHandled())
            {
                OnClick();
                e.Handled = true;
                return;
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Only items with a Click handler take over the header click; the others keep the
        /// ordinary open-on-press behaviour.
        /// </summary>
        private bool IsClickHandled() => _clickHandlers > 0;

        private int _clickHandlers;

        public new event RoutedEventHandler Click
        {
            add
            {
                AddHandler(ClickEvent, value);
                _clickHandlers++;
            }
            remove
            {
                RemoveHandler(ClickEvent, value);
                _clickHandlers--;
            }
        }

        protected override void OnSubmenuClosed(RoutedEventArgs e)
        {
            base.OnSubmenuClosed(e);
            IsChecked = false;
        }
    }
}
