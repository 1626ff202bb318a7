/*
 * A group settings page that, once loaded, walks the visual trees under SettingItemsPanel and
 * AboutPanel to gather the view models that children bind or set as their DataContext. It calls
 * OnLoaded on the lifecycle ones and passes the list to the page's
 * GroupMonitorHomeSettingViewModel. It also gives that view model a callback that opens a modal
 * batch quick-config dialog for a device list. On unload the same tree walk runs again, and
 * OnUnLoad is called before the base handler. The settings grid switches between three and four
 * columns as its width changes.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.ViewModel.Group;
using brireria.Core.Device.Model.Device;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Brireria.Base.Utils.Helper;
using Brireria.UI.MonitorControl.ViewModel.QuickConfig;
using Brireria.UI.MonitorControl.View.QuickConfig;
namespace Brireria.UI.MonitorControl.View.Group
{
    [InjectViewModel(typeof(GroupMonitorHomeSettingViewModel))]
    public partial class GroupMonitorHomeSettingView : LifecyclePage
    {

        public GroupMonitorHomeSettingView()
        {
            this.InitializeComponent();
        }

        protected override void OnPage_Loaded(object sender, RoutedEventArgs e)
        {
            base.OnPage_Loaded(sender, e);

            var childVMList = new List<ViewModelBase>();
            childVMList.AddRange(FindAllChildViewModel(SettingItemsPanel));
            childVMList.AddRange(FindAllChildViewModel(AboutPanel));
            // Lifecycle child view models get OnLoaded after base.OnPage_Loaded has run and before
            // the parent view model receives the list.
            foreach (var item in childVMList)
            {
                if (item is LifecycleViewModelBase lifeVM)
                {
                    lifeVM.OnLoaded();
                }
            }

            if (this.DataContext is GroupMonitorHomeSettingViewModel parentVM)
            {
                parentVM.InitializeAllViewModels(childVMList);

                // Passes ShowBatchQuickConfigDialog as the delegate the parent view model is given
                // for opening the batch dialog.
                parentVM.SetBatchQuickConfigDialogAction(ShowBatchQuickConfigDialog);
            }
        }

        private void ShowBatchQuickConfigDialog(IReadOnlyList<DeviceModel> devices)
        {
            var homeVm = DataContext as GroupMonitorHomeSettingViewModel;
            if (homeVm == null) { return; }

            // More than 200 devices shows an info message formatted with the limit and opens no
            // dialog, while exactly 200 still goes ahead.
            if (devices.Count > 200)
            {
                ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("QuickConfig_BatchMaxDevice"), 200), ResultType.Info);
                return;
            }

            var dialogViewModel = homeVm.CreateBatchQuickConfigViewModel(devices);
            // A null view model from the parent means no dialog is shown.
            if (dialogViewModel == null) { return; }

            var dialog = new BatchQuickConfigDialog
            {
                DataContext = dialogViewModel
            };

            // A close request from the view model closes the window, and closing the window
            // disposes the view model, so disposal happens however the dialog ends.
            dialogViewModel.CloseRequested += (_, _) => dialog.Close();
            dialog.Closed += (_, _) => dialogViewModel.Dispose();
            // ShowDialog blocks until the modal dialog closes.
            dialog.ShowDialog();
        }

        protected override void OnPage_UnLoaded(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt from the visual tree here rather than kept from load, so unload
            // covers whatever children exist at this moment.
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
            // Children are unloaded before the base handler runs, the reverse of the load order.
            base.OnPage_UnLoaded(sender, e);

        }

        private List<ViewModelBase> FindAllChildViewModel(FrameworkElement parent)
        {
            var collectedViewModelList = new List<ViewModelBase>();
            var visitedViewModelSet = new HashSet<ViewModelBase>();
            CollectChildViewModels(parent, collectedViewModelList, visitedViewModelSet);
            return collectedViewModelList;
        }

        /// <summary>
        /// Depth-first walk. A child's view model is taken only when its DataContext is bound or
        /// set locally on it, so elements that merely inherit a parent's DataContext add nothing.
        /// The visited set drops a view model already found under another element of the same
        /// panel.
        /// </summary>
        private void CollectChildViewModels(FrameworkElement parent, List<ViewModelBase> result, HashSet<ViewModelBase> visited)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var index = 0; index < childCount; index++)
            {
                // A visual child that is not a FrameworkElement is skipped together with
                // everything below it.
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

                // Recursion continues below every FrameworkElement, whether or not it contributed
                // a view model, so nested view models are found too.
                CollectChildViewModels(child, result, visited);
            }
        }
        private void SettingItemsPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is UniformGrid panel)
            {
                // Widths below 600 give three columns and 600 or more give four; for example,
                // 599.5 gives three.
                panel.Columns = e.NewSize.Width < 600 ? 3 : 4;
            }
        }
    }
}
