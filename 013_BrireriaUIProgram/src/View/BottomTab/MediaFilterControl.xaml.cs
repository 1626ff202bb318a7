/*
 * Drives the media filter toolbar: it switches between the template bar (mainStack) and the search
 * box depending on main window width and search box state, and keeps the resolution filter icon in
 * step with its popup. Loaded hooks the popup's IsOpen changes and the main window's SizeChanged,
 * and Unloaded removes the SizeChanged hook. The popup's Closed event runs the view model's
 * MediumResolutionsCommand, so the command runs each time the popup closes. The import and clear
 * commands are exposed as dependency properties for XAML binding.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Brireria.Base.Utils.Helper;
using Config;
using Brireria.UI.Common.Component.Buttons;
using Brireria.UI.Common.Component.Menus;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.ViewModel.BottomTab;

namespace Brireria.UI.Program.View.BottomTab;

/// <summary>
/// MediaFilterControl.xaml 的交互逻辑
/// </summary>
public partial class MediaFilterControl : StackPanel
{
    /// <summary>
    /// Registered under the wrapper's name ImportCommand, so XAML binds to ImportCommand even
    /// though the field is named ImportClickCommandProperty.
    /// </summary>
    public static readonly DependencyProperty ImportClickCommandProperty =
        DependencyProperty.Register(nameof(ImportCommand), typeof(ICommand), typeof(MediaFilterControl),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ClearCommandProperty =
        DependencyProperty.Register(nameof(ClearCommand), typeof(ICommand), typeof(MediaFilterControl),
            new FrameworkPropertyMetadata(null));

    public MediaFilterControl()
    {
        InitializeComponent();
        // On a theme change the popup's current state is passed to PopupIsOpenChanged, which reads
        // the icon from the resource dictionary again.
        CommonAppConfig.AppThemeTypeChanged += (s, e) => { PopupIsOpenChanged(mediunpopup, null); };
    }

    public ICommand ImportCommand
    {
        get { return GetValue(ImportClickCommandProperty) as ICommand; }
        set { SetValue(ImportClickCommandProperty, value); }
    }

    public ICommand ClearCommand
    {
        get { return (ICommand)GetValue(ClearCommandProperty); }
        set { SetValue(ClearCommandProperty, value); }
    }

    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        (DataContext as MediaListControlViewModel).IsClickRes = true;
        // Marking the event handled stops the click from bubbling further up the tree.
        e.Handled = true; // 标记事件已处理
    }

    private void MenuItemType_Click(object sender, RoutedEventArgs e)
    {
        if (sender is TopMenuItem menuItem)
        {
            // Both flags flip together. For example, unchecked and closed becomes checked and
            // open, and checked and open becomes unchecked and closed.
            menuItem.IsChecked = !menuItem.IsChecked;
            menuItem.IsSubmenuOpen = !menuItem.IsSubmenuOpen;
            // If the submenu ends up closed, IsChecked is forced to false so it cannot stay
            // checked while the submenu is closed.
            if (!menuItem.IsSubmenuOpen)
            {
                menuItem.IsChecked = false;
            }
        }
    }

    private void ImageButton_Click(object sender, RoutedEventArgs e)
    {
        var mainWindowWidth = Application.Current.MainWindow.ActualWidth;

        // At 1600 or less the template bar and search box share space, so the button swaps to the
        // search box and focuses it. Above 1600 the click changes nothing here.
        if (mainWindowWidth <= 1600)
        {
            if (mainStack != null)
            {
                mainStack.Visibility = Visibility.Collapsed;
            }

            if (SearchTextBox != null)
            {
                SearchTextBox.Visibility = Visibility.Visible;
                SearchTextBox.Focus();
            }
        }
    }

    private void MenuItemSort_Click(object sender, RoutedEventArgs e)
    {
        // The sender only gates the toggle. The state changed is always the named menusort item,
        // using the same check and open pairing as MenuItemType_Click.
        if (sender is TopMenuItem)
        {
            menusort.IsChecked = !menusort.IsChecked;
            menusort.IsSubmenuOpen = !menusort.IsSubmenuOpen;
            if (!menusort.IsSubmenuOpen)
            {
                menusort.IsChecked = false;
            }
        }
    }

    private void IconButton_Click(object sender, RoutedEventArgs e)
    {
        if (FindName("mediunpopup") is Popup popup)
        {
            popup.IsOpen = !popup.IsOpen;
            // Removing the handler before adding it means repeated clicks leave a single Closed
            // subscription, so the command runs once per close.
            popup.Closed -= TemplatePopupOnClosed;
            popup.Closed += TemplatePopupOnClosed;
        }
    }

    /// <summary>
    /// Popup 关闭时执行 MediumResolutionsCommand
    /// </summary>
    private void TemplatePopupOnClosed(object? sender, EventArgs e)
    {
        if (DataContext is MediaListControlViewModel model)
        {
            model.MediumResolutionsCommand.Execute(null);
        }
    }

    private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SearchText();
    }

    private void SearchText()
    {
        string? query = SearchTextBox?.Text;
    }

    private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        SearchText();
    }

    private void searchtext_LostFocus(object sender, RoutedEventArgs e)
    {
        // Queued at Background priority so the visibility check runs after the focus change has
        // been processed, when IsKeyboardFocused reflects the new state.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(ApplyMediaFilterToolbarVisibility));
    }

    private void MediaFilterControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (mediunpopup != null)
        {
            // The descriptor reports every IsOpen change, whether it comes from the button toggle
            // or the popup closing on its own, so the icon always follows the popup.
            DependencyPropertyDescriptor
                .FromProperty(Popup.IsOpenProperty, typeof(Popup))
                .AddValueChanged(mediunpopup, PopupIsOpenChanged);
        }

        if (Application.Current?.MainWindow != null)
        {
            Application.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;
        }

        // Applied once on load because SizeChanged only reports later resizes.
        ApplyMediaFilterToolbarVisibility();
    }

    private void MediaFilterControl_OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (Application.Current?.MainWindow != null)
        {
            Application.Current.MainWindow.SizeChanged -= MainWindow_SizeChanged;
        }
    }

    private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        ApplyMediaFilterToolbarVisibility();
    }

    /// <summary>宽窗显示模板栏；窄窗在搜索框聚焦或有输入文本时折叠模板栏并显示搜索框，否则折叠搜索框。</summary>
    private void ApplyMediaFilterToolbarVisibility()
    {
        var window = Application.Current?.MainWindow;
        if (window is null || SearchTextBox is null)
        {
            return;
        }

        // Example: at width 1800 the template bar is shown. ClearValue removes the local
        // Visibility so the search box falls back to its XAML or style value.
        if (window.ActualWidth > 1600)
        {
            if (mainStack != null)
            {
                mainStack.Visibility = Visibility.Visible;
            }

            SearchTextBox.ClearValue(UIElement.VisibilityProperty);
            return;
        }

        // Example: at width 1400 with text "abc", or with the box focused, the search box is shown
        // and the template bar collapsed. With empty or whitespace text and no focus, the search
        // box collapses instead.
        bool forceOpen = !string.IsNullOrWhiteSpace(SearchTextBox.Text) ||
                         SearchTextBox.IsKeyboardFocused || SearchTextBox.IsFocused;

        if (forceOpen)
        {
            if (mainStack != null)
            {
                mainStack.Visibility = Visibility.Collapsed;
            }

            SearchTextBox.Visibility = Visibility.Visible;
        }
        else
        {
            if (mainStack != null)
            {
                mainStack.Visibility = Visibility.Visible;
            }

            SearchTextBox.Visibility = Visibility.Collapsed;
        }
    }

    private void PopupIsOpenChanged(object? sender, EventArgs e)
    {
        // The sender must be a Popup because the theme handler and the descriptor both pass the
        // popup as sender. Any other sender is ignored.
        if (sender is not Popup popup)
            return;
        if (IconButton is null)
            return;

        if (popup.IsOpen)
        {
            var open = ResourceDictionaryManager.GetResourceObj<ImageSource>("Filter_Resolution_CheckedDrawingImage");
            // If the resource key is not found, the current image is kept.
            if (open != null)
            {
                IconButton.ToggleImagePath = open;
            }
        }
        else
        {
            var close = ResourceDictionaryManager.GetResourceObj<ImageSource>("Filter_Resolution_DrawingImage");
            if (close != null)
            {
                IconButton.ToggleImagePath = close;
            }
        }
    }

    private void IconButton_OnChecked(object sender, RoutedEventArgs e)
    {
    }
}
