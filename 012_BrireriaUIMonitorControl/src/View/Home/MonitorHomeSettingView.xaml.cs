/*
 * A home settings page that collects child view models under SettingItemsPanel and AboutPanel to
 * drive their OnLoaded and OnUnLoad calls and to hand them to MonitorHomeSettingViewModel. When an
 * enclosing MonitorHomeView is found in the visual tree, its view model's ShowQuickConfigDialog is
 * wired into both that view model and the settings view model. The page also sets the putAway
 * toggle from the main window size and the card count, and stops doing so once the user toggles
 * it. Window and panel size changes rerun that calculation, and the handlers are detached again on
 * unload.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.Home;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using WPF.UI.Toolkit.Controls.Buttons;

namespace Brireria.UI.MonitorControl.View.Home
{
    [InjectViewModel(typeof(MonitorHomeSettingViewModel))]
    public partial class MonitorHomeSettingView : LifecyclePage
    {
        /// <summary>
        /// Set by the first Checked or Unchecked event not caused by UpdatePutAwayState. It is
        /// never cleared in this class, so from then on the toggle is left to the user.
        /// </summary>
        private bool _isUserManuallyOperated = false;
        /// <summary>
        /// True only while UpdatePutAwayState assigns IsChecked, so the Checked and Unchecked
        /// handlers can tell that change apart from a user click.
        /// </summary>
        private bool _isUpdatingProgrammatically = false;

        public MonitorHomeSettingView()
        {
            this.InitializeComponent();
        }

        protected override void OnPage_Loaded(object sender, RoutedEventArgs e)
        {
            base.OnPage_Loaded(sender, e);

            var childVMList = new List<ViewModelBase>();
            childVMList.AddRange(FindAllChildViewModel(SettingItemsPanel));
            childVMList.AddRange(FindAllChildViewModel(AboutPanel));
            foreach (var item in childVMList)
            {
                if (item is LifecycleViewModelBase lifeVM)
                {
                    lifeVM.OnLoaded();
                }
            }

            if (this.DataContext is MonitorHomeSettingViewModel parentVM)
            {
                parentVM.InitializeAllViewModels(childVMList);

                // FindParentView walks up from this page; if there is no MonitorHomeView ancestor,
                // no quick-config action is set.
                if (FindParentView<MonitorHomeView>(this)?.DataContext is MonitorHomeViewModel monitorHomeVM)
                {
                    monitorHomeVM.ShowQuickConfigDialogAction = monitorHomeVM.ShowQuickConfigDialog;
                    parentVM.SetQuickConfigDialogAction(monitorHomeVM.ShowQuickConfigDialog);

                }
            }

            // Handlers are added on each load and removed on unload, so a page that loads again
            // does not subscribe twice.
            if (putAway != null)
            {
                putAway.Checked += PutAway_Checked;
                putAway.Unchecked += PutAway_Unchecked;
            }

            // The handler is removed on unload so the main window stops calling into a page that
            // is no longer shown.
            if (Application.Current.MainWindow is { } mainWindow)
            {
                mainWindow.SizeChanged += MainWindow_SizeChanged;
            }

            // Runs once right after loading so the toggle matches the current window without
            // waiting for a resize.
            UpdatePutAwayState();
        }

        protected override void OnPage_UnLoaded(object sender, RoutedEventArgs e)
        {
            var childVMList = new List<ViewModelBase>();
            childVMList.AddRange(FindAllChildViewModel(SettingItemsPanel));
            childVMList.AddRange(FindAllChildViewModel(AboutPanel));
            foreach (var item in childVMList)
            {
                if (item is LifecycleViewModelBase lifeVM)
                {
                    lifeVM.OnUnLoad();
                }
            }

            base.OnPage_UnLoaded(sender, e);

            if (putAway != null)
            {
                putAway.Checked -= PutAway_Checked;
                putAway.Unchecked -= PutAway_Unchecked;
            }

            if (Application.Current.MainWindow is { } mainWindow)
            {
                mainWindow.SizeChanged -= MainWindow_SizeChanged;
            }
        }

        private void PutAway_Checked(object sender, RoutedEventArgs e)
        {
            if (!_isUpdatingProgrammatically)
            {
                _isUserManuallyOperated = true;
            }
        }

        private void PutAway_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_isUpdatingProgrammatically)
            {
                _isUserManuallyOperated = true;
            }
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePutAwayState();
        }

        /// <summary>
        /// Returns the nearest visual ancestor of type T, or null when the root is reached without
        /// a match; the child itself is not tested.
        /// </summary>
        private static T? FindParentView<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                if (parent is T view)
                {
                    return view;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        private List<ViewModelBase> FindAllChildViewModel(FrameworkElement parent)
        {
            var collectedViewModelList = new List<ViewModelBase>();
            var visitedViewModelSet = new HashSet<ViewModelBase>();
            CollectChildViewModels(parent, collectedViewModelList, visitedViewModelSet);
            return collectedViewModelList;
        }

        /// <summary>
        /// Uses the same depth-first collection as the group page. Only elements whose DataContext
        /// is bound or locally set contribute, and duplicates within one panel are dropped.
        /// </summary>
        private void CollectChildViewModels(FrameworkElement parent, List<ViewModelBase> result, HashSet<ViewModelBase> visited)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var index = 0; index < childCount; index++)
            {
                if (VisualTreeHelper.GetChild(parent, index) is not FrameworkElement child)
                {
                    continue;
                }

                if (BindingOperations.IsDataBound(child, FrameworkElement.DataContextProperty) ||
                    child.ReadLocalValue(FrameworkElement.DataContextProperty) != DependencyProperty.UnsetValue)
                {
                    if (child.DataContext is ViewModelBase viewModel && visited.Add(viewModel))
                    {
                        result.Add(viewModel);
                    }
                }

                CollectChildViewModels(child, result, visited);
            }
        }

        private void SettingItemsPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is UniformGrid panel)
            {
                // The threshold here is 601, so a width of exactly 600 gives three columns. A new
                // column count changes the number of rows, so the toggle is recomputed.
                panel.Columns = e.NewSize.Width < 601 ? 3 : 4;
                UpdatePutAwayState();
            }
        }

        /// <summary>
        /// Does nothing after a user toggle, when either element is missing, or when there is no
        /// main window. Otherwise it checks putAway exactly when all cards fit.
        /// </summary>
        private void UpdatePutAwayState()
        {
            if (_isUserManuallyOperated)
            {
                return;
            }

            if (putAway == null || SettingItemsPanel == null)
            {
                return;
            }

            if (Application.Current.MainWindow is not { } mainWindow)
            {
                return;
            }

            var windowWidth = mainWindow.ActualWidth;
            var windowHeight = mainWindow.ActualHeight;

            var canDisplayAll = CanDisplayAllCards(windowWidth, windowHeight);

            // The flag is raised around the assignment and cleared in finally, so the resulting
            // Checked or Unchecked event is not counted as a user action, even if the assignment
            // throws.
            _isUpdatingProgrammatically = true;
            try
            {
                putAway.IsChecked = canDisplayAll;
            }
            finally
            {
                _isUpdatingProgrammatically = false;
            }
        }

        /// <summary>
        /// All cards fit only when the window is at least 1920 wide and tall enough for the card
        /// rows plus the fixed details and about heights.
        /// </summary>
        private bool CanDisplayAllCards(double windowWidth, double windowHeight)
        {
            const double MinWidth = 1920;
            if (windowWidth < MinWidth)
            {
                return false;
            }

            if (SettingItemsPanel == null)
            {
                return false;
            }

            // Every FrameworkElement among the grid's visual children counts as one card.
            var totalCards = 0;
            var childCount = VisualTreeHelper.GetChildrenCount(SettingItemsPanel);
            for (var index = 0; index < childCount; index++)
            {
                if (VisualTreeHelper.GetChild(SettingItemsPanel, index) is FrameworkElement)
                {
                    totalCards++;
                }
            }

            var columns = SettingItemsPanel.Columns;
            if (columns <= 0)
            {
                // Columns at or below zero fall back to the 601 threshold, applied to the window
                // width. Since this point is reached only at widths of 1920 or more, the fallback
                // is always four.
                columns = windowWidth < 601 ? 3 : 4;
            }
            // For example, 10 cards in 4 columns give Ceiling(2.5) = 3 rows.
            var rows = (int)System.Math.Ceiling(totalCards / (double)columns);

            const double IconHeight = 110;
            const double DetailsHeight = 225;
            const double AboutPanelHeight = 95;

            // Continuing the example, 3 × 110 + 225 + 95 = 650, so a window 1920 wide and at least
            // 650 high can show all the cards.
            var requiredHeight = rows * IconHeight + DetailsHeight + AboutPanelHeight;

            return requiredHeight <= windowHeight;
        }
    }
}
