/*
 * Code-behind for the external device control. Mouse wheel input over the cards is sent to an
 * ancestor ScrollViewer named "scroll", unless the pointer sits inside a combo box drop-down. Two
 * other handlers run view model commands or validation. The view model and the scroller are
 * captured in Loaded handlers, and the wheel, hyperlink and validation handlers rely on those
 * captures. The remaining members are generic visual-tree search helpers.
 */
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.Component.Textboxs;
using Brireria.UI.Common.Component.Lifecycle;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Brireria.UI.MonitorControl.ViewModel.ExternalDevice;
using Brireria.Base.FrameRouter.Attributes;

namespace Brireria.UI.MonitorControl.View.ExternalDevice
{
    /// <summary>
    /// ExternalDeviceView.xaml 的交互逻辑
    /// </summary>
    [InjectViewModel(typeof(ExternalDeviceVM))]
    public partial class ExternalDeviceView : LifecycleUserControl
    {
        /// <summary>
        /// Set from DataContext in OnUserControl_Loaded; stays null if the DataContext is not an
        /// ExternalDeviceVM.
        /// </summary>
        private ExternalDeviceVM ViewModel;

        /// <summary>
        /// The outer scroller found in root_Loaded; the wheel handler does nothing while it is
        /// null.
        /// </summary>
        private ScrollViewer _scrollViewer;

        public ExternalDeviceView()
        {
            InitializeComponent();
        }

        protected override void OnUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            base.OnUserControl_Loaded(sender, e);
            ViewModel = DataContext as ExternalDeviceVM;
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Captures the parent ScrollViewer named "scroll"
            _scrollViewer = FindParentByName<ScrollViewer>(this, "scroll");
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first descendant of type T, checking each
        /// child before that child's subtree. Returns null if none is found.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search for the first FrameworkElement whose Tag, converted with ToString,
        /// equals tag exactly. Elements with a null Tag are skipped, but their children are still
        /// searched.
        /// </summary>
        private FrameworkElement FindElementByTag(DependencyObject parent, string tag)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement element && element.Tag != null && element.Tag.ToString() == tag)
                {
                    return element;
                }

                var result = FindElementByTag(child, tag);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Integer division scales the wheel delta: a delta of 120 (one notch up) lowers the offset
        /// by 40 pixels. Marking the event handled stops inner controls from scrolling as well.
        /// </summary>
        private void MultiFunctionalCards_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            DependencyObject directlyOver = Mouse.DirectlyOver as DependencyObject;
            if (IsComboBoxDropDownOpen(directlyOver)) return;
            if (_scrollViewer is { } scrollViewer)
            {
                double verticalOffset = scrollViewer.VerticalOffset - e.Delta / 3;
                scrollViewer.ScrollToVerticalOffset(verticalOffset);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The search starts at the child's parent, so the child itself is never returned. With a
        /// null or empty name, the first ancestor of type T wins; otherwise that ancestor must also
        /// be a FrameworkElement with a matching Name.
        /// </summary>
        public static T FindParentByName<T>(DependencyObject child, string name) where T : DependencyObject
        {
            DependencyObject current = VisualTreeHelper.GetParent(child);
            while (current != null)
            {
                if (current is T)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        if (current is FrameworkElement element && element.Name == name)
                        {
                            return (T)current;
                        }
                    }
                    else
                    {
                        return (T)current;
                    }
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Runs LoadTextBox with a null parameter on the view model captured at load.
        /// </summary>
        private void Hyperlink_RequestTextBox(object sender, RequestNavigateEventArgs e)
        {
            ViewModel.LoadTextBox.Execute(null);
        }

        /// <summary>
        /// Gives the same result as FindVisualChild: the first match in depth-first order, with the
        /// loop stopping as soon as a subtree yields a match.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            T child = default(T);
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var v = VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        private void HintInputTextBoxWithDel_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox textBox)
            {
                // The group id must be 1 to 64 ASCII letters or digits. For example, "abc_1" is
                // flagged because of the underscore. Matching throws if it runs longer than one
                // second.
                this.ViewModel.IsGroupIdError = !Regex.IsMatch(textBox.Text, @"^[a-zA-Z0-9]{1,64}$", RegexOptions.None, TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Walks up from the element under the mouse and reports true on reaching a ScrollViewer
        /// named "PopupScroll". Visual and Visual3D nodes step to their visual parent. Other nodes,
        /// such as text content elements, step to their logical parent, because the visual tree
        /// helper accepts only visuals.
        /// </summary>
        private bool IsComboBoxDropDownOpen(DependencyObject element)
        {
            while (element != null)
            {
                if (element is ScrollViewer popup)
                {
                    if (popup.Name == "PopupScroll")
                    {
                        return true;
                    }
                }
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return false;
        }
    }
}
