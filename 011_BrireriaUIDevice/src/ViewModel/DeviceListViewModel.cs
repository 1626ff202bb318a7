/*
 * Drives the device list page: it loads the device tree, runs device discovery in the background
 * and builds a right-click menu for each device that matches its connection status. A work-mode
 * switch calls LoadForWorkModelSwitch, which initialises the list service. Its callback fills the
 * tree and then starts the UDP search, first asking the user to free the listener port when the
 * service reports a non-default one. Each menu entry is bound to a DelegateCommand created in the
 * constructor. Most commands check device support, then open a modal dialog or route to the debug
 * page. The login window is kept in a field so that CloseWindow can close it later.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Device;
using System.Windows.Controls;
using System.Windows.Media;
using Brireria.Base.Utils.Helper;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.UI.Common.View;
using Brireria.Base.FrameRouter.Service;
using Brireria.UI.Common.Component;
using Brireria.Bll.Model.Device;
using Brireria.UI.Device.View;
using Brireria.UI.Device.ViewModel.List;
using Brireria.Base.Log;
using Brireria.UI.Common.Enum;
using Config;
using Base.MessageCenter;

namespace Brireria.UI.Device.ViewModel
{
    public class DeviceListViewModel : AbsDeviceListViewModel
    {
        public void StartSearch()
        {
            NLogHelper.LogDebug(LogModuleType.DialogOperation, "[UI DIALOG] StartSearch schedule: DeviceListViewModel action=SearchDevices");
            // The search runs on a thread-pool thread so the caller, often a dispatcher callback,
            // is not blocked. Any exception is caught and logged inside the task, so it never
            // reaches the caller, and the end log line is written whether or not the search
            // failed.
            Task.Run(() =>
            {
                NLogHelper.LogDebug(LogModuleType.DialogOperation, "[UI DIALOG] StartSearch begin: DeviceListViewModel action=SearchDevices");
                try
                {
                    _deviceListService.SearchDevices(SearchDevicesHandle);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.DeviceError, "DeviceList.OnLoaded StartSearch background exception", ex);
                }
                NLogHelper.LogDebug(LogModuleType.DialogOperation, "[UI DIALOG] StartSearch end: DeviceListViewModel action=SearchDevices");
            });
        }
        public DeviceListViewModel()
        {
            // Every command's can-execute predicate returns true, so menu items are never disabled
            // by the command. Status-based filtering happens in CreateDeviceContextMenu instead.
            this.DeviceReSizeCommand = new DelegateCommand<DeviceModel>(this.OnDeviceReSizeCommand, args => true);
            this.DeviceRenameCommand = new DelegateCommand<DeviceModel>(this.OnDeviceRenameCommand, args => true);
            this.DeviceChangePwdCommand = new DelegateCommand<DeviceModel>(this.OnDeviceChangePwdCommand, args => true);
            this.DeviceLoginOutCommand = new DelegateCommand<DeviceModel>(this.OnDeviceLoginOutCommand, args => true);
            this.DeviceLogDownLoadCommand = new DelegateCommand<DeviceModel>(this.OnDeviceLogDownLoadCommand, args => true);
            this.DeviceLoginInCommand = new DelegateCommand<DeviceModel>(this.OnDeviceLoginInCommand, args => true);

            CommonAppConfig.AppLanguageChanged += AppLanguageChanged;

            // The startup snapshot preload is requested while the view model is being constructed,
            // before any LoadForWorkModelSwitch call.
            _deviceListService.PreloadStartupSnapshot(false);
        }
        /// <summary>
        /// 语言切换
        /// </summary>
        private void AppLanguageChanged(object sender, LanguageType e)
        {
            // 在此处切换语言
            Bll.Device.DeviceListService.Instance.UpdateLoginStateFromLanguage();
        }
        public override void LoadForWorkModelSwitch()
        {
            NLogHelper.LogInfo(LogModuleType.DeviceError, "[PerfTiming][ListOnLoad] count=0 sn=- extra=DeviceListViewModel");
            this.IsSetDefaultSelectDevice = false;

            // The searching indicator is raised only when the tree is missing or has no children.
            // An already populated tree keeps showing its items while it reloads.
            if ((this.TreeViewItems?.Children?.Count ?? 0) == 0)
            {
                this.IsSearching = true;
            }
            // Inside the init callback, the tree is handed to SearchDevicesHandle first and only
            // then does discovery begin, so search results arrive after the initial tree is in
            // place.
            _deviceListService.Init(false, (tree) =>
            {
                this.SearchDevicesHandle(tree);
                BeginUdpSearchAfterInit();
            });
        }

        public override void UnloadForWorkModelSwitch()
        {
            // The search is stopped before the base unload runs, so discovery does not keep
            // feeding a list that is being torn down.
            this.StopSearch();

            base.UnloadForWorkModelSwitch();
        }

        private void BeginUdpSearchAfterInit()
        {
            // With the default port, the search is simply queued. Otherwise the port-in-use dialog
            // is shown at ApplicationIdle priority, which lets the UI finish its pending work
            // before the modal prompt appears.
            if (_deviceListService.GetUseDefaultUdpSearchListenerPort())
            {
                StartSearchAfterHistoryTreeRender();
                return;
            }

            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                UdpSearchWhenPortNotDefault();
            }, true, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void StartSearchAfterHistoryTreeRender()
        {
            // Background priority is lower than WPF's Render priority, so any pending layout and
            // rendering of the tree runs before StartSearch is invoked.
            UiDispatcherHelper.Post(() =>
            {
                StartSearch();
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void UdpSearchWhenPortNotDefault()
        {
            // The dialog is opened with ShowDialog, which blocks, so StartSearch runs only after
            // the user has closed the port prompt.
            NotifyUdpPortInUseAndTryRestore();
            StartSearch();
        }

        /// <summary>
        /// 提示端口被占用，并尝试重启监听
        /// </summary>
        private void NotifyUdpPortInUseAndTryRestore()
        {
            var dialogWindow = new DialogWindow(true);
            var dialogBox = dialogWindow.DataContext as DialogBoxViewModel;
            // If the window's DataContext is not a DialogBoxViewModel, nothing is shown and the
            // method returns silently; the caller still goes on to start the search.
            if (dialogBox == null)
            {
                return;
            }

            dialogBox.SetDialogType(Common.Enum.DialogType.OnlyISKnowType, "");
            dialogBox.Content = Base.Utils.Helper.ResourceDictionaryManager.GetResource("UdpPortTip");
            dialogBox.RightButtonIsVisible = Visibility.Collapsed;
            dialogBox.LoadButtonIsVisible = Visibility.Visible;

            // The load action waits 3000 ms and then checks port 16600 again. If the port is still
            // occupied it returns false without touching the listener. Otherwise it restarts the
            // UDP listener on that same port and returns true.
            dialogBox.LoadFunc = async () =>
            {
                await Task.Delay(3000);
                if (Base.Utils.Helper.NetworkHelper.IsUdpPortInUse(16600))
                {
                    return false;
                }
                _deviceListService.RestartUdpListener(16600);
                return true;
            };

            dialogWindow.ShowDialog();
        }


        public void StopSearch()
        {
            DeviceListService.StopSearchDevices();
            // Clearing the selection means no device stays highlighted once discovery has been
            // stopped.
            this.SelectedTreeItemModel = null;
        }

        public DelegateCommand<DeviceModel> DeviceReSizeCommand { get; }

        public DelegateCommand<DeviceModel> DeviceRenameCommand { get; }

        public DelegateCommand<DeviceModel> DeviceChangePwdCommand { get; }
        public DelegateCommand<DeviceModel> DeviceLoginOutCommand { get; }
        public DelegateCommand<DeviceModel> DeviceLogDownLoadCommand { get; }
        public DelegateCommand<DeviceModel> DeviceSysLogDownLoadCommand { get; }

        public DelegateCommand<DeviceModel> DeviceLoginInCommand { get; }



        protected override bool OnCheckGroupNameExists(TreeItemModel deviceGroup)
        {
            return DeviceListService.CheckGroupNameExists(deviceGroup);
        }

        protected override void CreateDeviceContextMenu(TreeDeviceItemModel itemModelDeviceModel)
        {
            // The menu has three shapes. Offline devices get log viewing and delete. Logged-in
            // devices get resize, rename, password change, log viewing, a separator and logout.
            // Any other status except OnlineNotLogged gets an empty styled menu, and
            // OnlineNotLogged gets a login-only menu.
            if (itemModelDeviceModel.DeviceModel.Status != DeviceStatus.OnlineNotLogged)
            {
                Style DefaultContextMenuStyle = Base.Utils.Helper.ResourceDictionaryManager.GetResourceObj<Style>("DefaultContextMenu");
                Brush defaultBorderBrush = Base.Utils.Helper.ResourceDictionaryManager.GetResourceObj<Brush>("DefaultBorderBrush");
                ContextMenu menu = new ContextMenu { Style = DefaultContextMenuStyle, BorderBrush = defaultBorderBrush };

                if (itemModelDeviceModel.DeviceModel.Status == DeviceStatus.Offline)
                {
                    var menuItem = CreateTopMenuItem(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Debugging_showdebuglog"), this.DeviceLogDownLoadCommand, itemModelDeviceModel.DeviceModel, "RightItemDownLoadDrawingImage");
                    menu.Items.Add(menuItem);

                    // Unlike the other entries, delete receives the tree item rather than its
                    // DeviceModel, because DeviceDeleteCommand takes the item model.
                    var deleteMenuItem = CreateTopMenuItem(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemDelete"), this.DeviceDeleteCommand, itemModelDeviceModel, "RightItemDeleteDrawingImage");
                    menu.Items.Add(deleteMenuItem);
                }
                else if (itemModelDeviceModel.DeviceModel.Status == DeviceStatus.OnlineLogged)
                {
                    var ReSizemenuItem = CreateTopMenuItem(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_ResetScreenWidth"), this.DeviceReSizeCommand, itemModelDeviceModel.DeviceModel, "RightItemResizeDrawingImage");
                    menu.Items.Add(ReSizemenuItem);

                    var Renamemenu = CreateTopMenuItem(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_Rename"), this.DeviceRenameCommand, itemModelDeviceModel.DeviceModel, "RightItemEditDrawingImage");
                    menu.Items.Add(Renamemenu);

                    var ChangePasswordmenu = CreateTopMenuItem(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_ChangePwdTitle"), this.DeviceChangePwdCommand, itemModelDeviceModel.DeviceModel, "RightItemChangePwdDrawingImage");
                    menu.Items.Add(ChangePasswordmenu);

                    var DeviceLogDownLoadmenu = CreateTopMenuItem(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Debugging_showdebuglog"), this.DeviceLogDownLoadCommand, itemModelDeviceModel.DeviceModel, "RightItemDownLoadDrawingImage");
                    menu.Items.Add(DeviceLogDownLoadmenu);


                    // The negative left margin of -30 pulls the separator under the icon column so
                    // it spans the full menu width.
                    var seperator = new Separator { Margin = new Thickness(-30, 4, 0, 4), Background = Base.Utils.Helper.ResourceDictionaryManager.GetResourceObj<Brush>("DefaultBorderBrush") };
                    menu.Items.Add(seperator);


                    var LoginOutmenu = CreateTopMenuItem(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLoginOut"), this.DeviceLoginOutCommand, itemModelDeviceModel.DeviceModel, "RightItemLoginOutDrawingImage");
                    menu.Items.Add(LoginOutmenu);
                }
                this.DeviceContextItems = menu;
            }
            else
            {
                Style DefaultContextMenuStyle = Base.Utils.Helper.ResourceDictionaryManager.GetResourceObj<Style>("DefaultContextMenu");
                Brush defaultBorderBrush = Base.Utils.Helper.ResourceDictionaryManager.GetResourceObj<Brush>("DefaultBorderBrush");
                ContextMenu menu = new ContextMenu { Style = DefaultContextMenuStyle, BorderBrush = defaultBorderBrush };

                var LoginIn = CreateTopMenuItem(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Text_Device_Login"), this.DeviceLoginInCommand, itemModelDeviceModel.DeviceModel, "LoginDrawingImage");
                // The login-only menu has a single short entry; a minimum width of 100 keeps it
                // from collapsing to the text width.
                LoginIn.MinWidth = 100;
                menu.Items.Add(LoginIn);
                this.DeviceContextItems = menu;
            }
        }

        protected override void OnAddDeviceAction()
        {
            var dialog = new SearchDeviceByIp();
            var dialogViewModel = dialog.DataContext as SearchDeviceByIpViewModel;
            if (dialogViewModel != null)
            {
                // Closing the add-by-IP dialog restarts discovery, and confirming passes the
                // entered IPs to DeviceManager. If the DataContext is not the expected view model,
                // the dialog still opens but neither callback is wired.
                dialogViewModel.CloseAction = this.StartSearch;
                dialogViewModel.ConfirmAction = DeviceManager.Instance.AddSearchIps;
            }
            NLogHelper.LogDebug(LogModuleType.DialogOperation, "[UI DIALOG] ShowDialog start: SearchDeviceByIp entry=DeviceListViewModel.OnAddDeviceAction");
            dialog.ShowDialog();
            NLogHelper.LogDebug(LogModuleType.DialogOperation, "[UI DIALOG] ShowDialog end: SearchDeviceByIp entry=DeviceListViewModel.OnAddDeviceAction");
        }


        //查日志
        private void OnDeviceLogDownLoadCommand(DeviceModel device)
        {
            NLogHelper.LogDebug("调试窗口,右键启动日志下载,设备:" + device?.AliasName);
            // The support check applies only to non-null devices that are not offline. A null or
            // offline device goes straight to the debug page, so logs can still be viewed for
            // devices that cannot be queried.
            if (device != null && device.Status != DeviceStatus.Offline)
            {
                if (!device.IsSupport())
                {
                    ResultBox.Instance.ShowResult(Base.Utils.Helper.ResourceDictionaryManager.GetResource("DebugTool_NotSupport"), ResultType.Failed);
                    return;
                }
            }
            this.ShowDebugWindow();
        }

        public void ShowDebugWindow()
        {

            NLogHelper.LogDebug("调试窗口,右键启动获取窗口");
            var mainBasePageRouter = RouterManager.Instance.MainBasePageRouter;

            // The ResetToLogFileTab flag is passed as a navigation parameter to the debug page. If
            // no main router is registered, the null-conditional call means nothing happens.
            Dictionary<string, object> parameter = new Dictionary<string, object>()
            {
                {"ResetToLogFileTab",true }
            };
            mainBasePageRouter?.NavigateTo(UI.Common.Component.MainBasePageRouterName.Debug, parameter);
        }

        private void OnDeviceRenameCommand(DeviceModel device)
        {
            if (device != null)
            {
                if (!device.IsSupport())
                {
                    ResultBox.Instance.ShowResult(Base.Utils.Helper.ResourceDictionaryManager.GetResource("DebugTool_NotSupport"), ResultType.Failed);
                    return;
                }
            }

            var rename = new RenameView(device);
            rename.ShowDialog();
        }

        private void OnDeviceReSizeCommand(DeviceModel device)
        {
            if (device != null)
            {
                if (!device.IsSupport())
                {
                    ResultBox.Instance.ShowResult(Base.Utils.Helper.ResourceDictionaryManager.GetResource("DebugTool_NotSupport"), ResultType.Failed);
                    return;
                }
            }
            var reSize = new DeviceReSizeView(device);
            reSize.ShowDialog();
        }

        private void OnDeviceLoginOutCommand(DeviceModel device)
        {
            var dialogWindow = new DialogWindow(true);
            var dialogBox = (DialogBoxViewModel)dialogWindow.DataContext;
            dialogBox.SetDialogType(Common.Enum.DialogType.YesCancelType, "");
            dialogBox.Content = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLoginOutTipTitle");
            dialogBox.ContentTip = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLoginOutTipContent");
            dialogBox.TipsVisibility = Visibility.Visible;
            dialogBox.RightButtomText = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLoginOutButton");
            // The callback runs only if the user confirms the dialog. A logout failure is caught
            // and tracked with its exception message instead of being rethrown. In either case the
            // MainRouterMessage is published afterwards at DataBind priority.
            dialogBox.ConfirmCallback = () =>
            {
                try
                {
                    Bll.Device.DeviceListService.Instance.LoginOut(device);
                    TrackTerminalControlResult(Base.TrackingPoint.Models.Enums.TerminalControlOperationType.Logout, Base.TrackingPoint.Models.Enums.ControlPageName.DeviceControl, device, true);
                }
                catch (Exception ex)
                {
                    TrackTerminalControlResult(Base.TrackingPoint.Models.Enums.TerminalControlOperationType.Logout, Base.TrackingPoint.Models.Enums.ControlPageName.DeviceControl, device, false, "", ex.Message);
                }
                MessageCenter.Instance.Publish(this, new MessageEventArgs("MainRouterMessage"), System.Windows.Threading.DispatcherPriority.DataBind);
            };
            // Show is non-modal, so this method returns at once and the logout happens later
            // through ConfirmCallback.
            dialogWindow.Show();
        }

        private void OnDeviceLoginInCommand(DeviceModel device)
        {
            var vm = GetScreenOnlinePageViewModel();
            if (vm != null)
            {
                // Login is skipped while monitoring or real-time debugging is active on the screen
                // page. When no such page is found, login proceeds.
                if (vm.MonitoringBtnCheck || vm.RealTimeDebuggingCheck)
                {
                    return;
                }
            }
            // The window is stored in _win, owned by the main window, so CloseWindow can close it
            // from elsewhere.
            _win = new LoginPage();
            _win.UpdateDeviceName(device.AliasName);
            _win.Owner = System.Windows.Application.Current.MainWindow;
            _win.Show();
        }
        private LoginPage _win;


        private ScreenOnlinePageViewModel GetScreenOnlinePageViewModel()
        {
            // Windows are visited in Application.Windows order, and for each one only the first
            // ScreenControls in its visual tree is examined. The first one whose DataContext is a
            // ScreenOnlinePageViewModel wins.
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                var screenControl = FindVisualChild<ScreenControls>(window);
                if (screenControl != null)
                {
                    var viewModel = screenControl.DataContext as ScreenOnlinePageViewModel;
                    if (viewModel != null)
                    {
                        return viewModel;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// This is a depth-first, pre-order search: each child is tested before its own
        /// descendants, and the first match anywhere in the subtree is returned. A null parent or a
        /// tree with no match yields null.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T typedChild)
                    return typedChild;

                T foundChild = FindVisualChild<T>(child);
                if (foundChild != null)
                    return foundChild;
            }
            return null;
        }


        public void CloseWindow()
        {
            // The field is cleared after closing, so a second call, or a call before any login
            // window was opened, does nothing.
            if (this._win != null)
            {
                this._win.Close();
                this._win = null;
            }
        }
        private void OnDeviceChangePwdCommand(DeviceModel device)
        {
            // A null device opens nothing here, whereas rename and resize still create their views
            // for a null device.
            if (device != null)
            {
                if (!device.IsSupport())
                {
                    ResultBox.Instance.ShowResult(Base.Utils.Helper.ResourceDictionaryManager.GetResource("DebugTool_NotSupport"), ResultType.Failed);
                    return;
                }
                var change = new ChangePasswordView(device);
                change.ShowDialog();
            }
        }

        protected override void OnAddGroup()
        {
            // Top-level groups take their generated name from the service, using "Root" as the
            // parent key. AddGroup then attaches the group to the tree root.
            var name = DeviceListService.GetMaxName(GroupType.Group, "Root");
            NLogHelper.LogInfo("添加分组，名称：" + name);
            AddGroup(TreeViewItems, name, GroupType.Group);
        }

        protected override void OnAddSubGroup(TreeGroupItemModel group)
        {
            // For subgroups, the parent group's Id is the parent key for name generation, so names
            // are derived within that group.
            var name = DeviceListService.GetMaxName(GroupType.Group, group.Id);
            AddGroup(group, name, GroupType.Group);
        }
    }
}
