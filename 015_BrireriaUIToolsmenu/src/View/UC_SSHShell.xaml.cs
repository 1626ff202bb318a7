/*
 * Obsolete embedded SSH terminal control that connects to the selected device and renders a shell
 * stream in terminalControl. The control creates its own SSHShellViewModel. On Loaded it
 * subscribes to the view model's Error and DeviceChanged events and connects to the current
 * device, and every later device change connects again. For an online device, ConnectToDevice
 * awaits a new SSH connection, then Connect stops the old notifier, wires a ShellStreamNotifier
 * through the view model to the terminal, and fits the character grid to the control. A demo-mode
 * device instead gets a blank session backed by an in-memory stream. The notifier and Connection
 * fields carry the live session between these calls.
 */
using Brireria.Base.Log;
using Brireria.UI.Common.Component.Lifecycle;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Toolsmenu.SshShell.Services;
using Brireria.UI.Toolsmenu.ViewModel;
using Brireria.UI.Toolsmenu.View.SSHResource;
using Brireria.UI.Toolsmenu.View.SSHResource.Data;
using Brireria.UI.Toolsmenu.View.SSHResource.Helper;
using Renci.SshNet;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Toolsmenu.View
{
    /// <summary>
    /// 旧版嵌入式 SSH 控件已被独立窗口 <see cref="Brireria.UI.Toolsmenu.SshShell.Window.SshShellWindow"/> 替代。
    /// 此视图随 <see cref="Tabs.DebugToolsSshPage"/> 一同保留为历史兼容壳，不再承载新功能。
    /// </summary>
    [Obsolete("旧版嵌入式 SSH 视图，已由独立窗口 SshShell 替代；仅为兼容历史链路暂时保留，请勿新增调用。")]
    public partial class UC_SSHShell : LifecycleUserControl
    {
        /// <summary>
        /// Created in the constructor; Connect, the demo reset and resizing use this field, whereas
        /// the event handlers read DataContext.
        /// </summary>
        private SSHShellViewModel viewModel;
        /// <summary>
        /// The current stream source; it is stopped before it is replaced in Connect and in the
        /// demo reset.
        /// </summary>
        private IWindowStreamNotifier notifier;
        /// <summary>
        /// The most recent SSH connection; it is set to null in demo mode.
        /// </summary>
        public Connection Connection { get; set; }
        public string sshPassword;
        public Action<string> action;

        public UC_SSHShell()
        {
            InitializeComponent();
            viewModel = new SSHShellViewModel();
            this.DataContext = viewModel;
            
            // 添加可见性变化事件处理
            this.IsVisibleChanged += OnIsVisibleChanged;
            
            // 监听尺寸变化
            this.SizeChanged += this_SizeChanged;
            // Any click focuses the terminal; the caret is only forced on for demo devices.
            terminalControl.PreviewMouseDown += TerminalControl_PreviewMouseDown;
        }

        private void TerminalControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ActivateDemoTerminalFocus();

            if (viewModel?.CurrentDeviceModel?.DeviceType == DeviceType.DemoMode)
            {
                terminalControl.ActivateCaret();
            }
        }

        /// <summary>
        /// 当页面变为可见时的处理
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible is handled; hiding the control does nothing.
            if (e.NewValue is bool isVisible && isVisible)
            {
                // 当页面变为可见时，刷新UI以确保命令提示符可见
                if (viewModel?.CurrentDeviceModel?.DeviceType == DeviceType.DemoMode && viewModel.Terminal != null)
                {
                    EnsureDemoCaretVisible();
                }
            }
        }

        /// <summary>
        /// ViewModel设备改变事件处理
        /// </summary>
        private void ViewModel_DeviceChanged(object sender, EventArgs e)
        {
            // 确保在UserControl已加载的情况下才执行连接操作
            if (DataContext is SSHShellViewModel viewModel && viewModel.CurrentDeviceModel != null && this.IsLoaded)
            {
                NLogHelper.LogDebug($"设备改变触发SSH连接: {viewModel.CurrentDeviceModel.AliasName}");
                // IsLoaded prevents connecting before Loaded, which connects by itself. The task
                // is not awaited, but failures of online connections are caught and logged inside
                // ConnectToDevice.
                _ = ConnectToDevice(viewModel.CurrentDeviceModel);
            }
        }

        /// <summary>
        /// ViewModel错误事件处理
        /// </summary>
        private void ViewModel_Error(object sender, Brireria.UI.Toolsmenu.ViewModel.ErrorEventArgs e)
        {
            NLogHelper.LogError("SSHShellViewModel_Error" + e.Message);
        }

        private void this_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ChangeSizeAndCharNumber();
        }

        public void Connect(ShellStream stream, ConnectionSettings settings)
        {
            // The previous notifier is stopped before a new one takes over the terminal control.
            notifier?.Stop();
            
            notifier = new ShellStreamNotifier(terminalControl, stream);

            //创建Terminal类,用来监听元素的改变
            viewModel.Connect(notifier, stream, settings);

            // The required order is view model connected, notifier started, terminal bound, and
            // then the grid resized to the current control size.
            notifier.Start();//线程的启动
            terminalControl.Terminal = viewModel.Terminal;//监听viewModel.Terminal的值的变化

            ChangeSizeAndCharNumber();
        }

        private void OnKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only focus that lands on the control itself is forwarded to the terminal.
            if (e.NewFocus == this)
            {
                terminalControl.Focus();
                Keyboard.Focus(terminalControl);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is SSHShellViewModel viewModel)
            {
                // Each handler is removed before it is added, so repeated Loaded events never
                // register it twice.
                viewModel.Error -= ViewModel_Error;
                viewModel.Error += ViewModel_Error;
                viewModel.DeviceChanged -= ViewModel_DeviceChanged;
                viewModel.DeviceChanged += ViewModel_DeviceChanged;

                // A device that is already selected connects at once; later selections arrive
                // through DeviceChanged.
                if (viewModel.CurrentDeviceModel != null)
                {
                    _ = ConnectToDevice(viewModel.CurrentDeviceModel);
                }
            }
        }

        /// <summary>
        /// 根据设备类型智能选择连接方式
        /// </summary>
        /// <param name="deviceModel">设备模型</param>
        /// <returns></returns>
        private async Task ConnectToDevice(DeviceModel deviceModel)
        {
            // Demo devices never open SSH; the terminal is reset to an empty local session and
            // enabled.
            if (deviceModel != null && deviceModel.DeviceType == DeviceType.DemoMode)
            {
                NLogHelper.LogDebug($"演示模式虚拟设备跳过SSH连接: {deviceModel.AliasName}");
                ResetSshShellForDemoMode();
                root.IsEnabled = true;
                return;
            }

            //当前选择的设备是否已经连接
            if (deviceModel != null && deviceModel.Status == DeviceStatus.Online)
            {
                NLogHelper.LogDebug($"开始连接设备: {deviceModel.AliasName}");
                
                try
                {
                    root.IsEnabled = false;

                    ConnectionSettings settings = new ConnectionSettings();
                    settings.ServerAddress = deviceModel.IpAddress;
                    settings.ServerPort = 1212;
                    settings.Username = "admin";
                    settings.Password = SshShellPasswordResolver.Resolve(deviceModel);

                    var helper = new SSHHelper();

                    // The old connection is disconnected only after the new one is wired up, so if
                    // connecting throws, the old one stays open.
                    var previousConnection = this.Connection;
                    this.Connection = await helper.MakeConnectionAsync(settings, 160, 40);

                    Connect(this.Connection.Stream, this.Connection.Settings);
                    root.IsEnabled = true;

                    if (previousConnection?.Client?.IsConnected == true)
                    {
                        previousConnection.Client.Disconnect();
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError("SSHShell_Loaded" + ex.Message);
                }
            }
            else
            {
                NLogHelper.LogInfo("设备未选择或设备未登录");
            }
        }

        private void ResetSshShellForDemoMode()
        {
            notifier?.Stop();
            notifier = null;

            // A failed disconnect is logged at debug level only, so the reset still completes.
            try
            {
                if (Connection?.Client?.IsConnected == true)
                {
                    Connection.Client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug($"演示模式清空SSH界面时断开连接: {ex.Message}");
            }

            Connection = null;

            // The view model receives a notifier that never raises DataAvailable, a null stream
            // and default settings, so the terminal shows a blank session.
            var emptyNotifier = new EmptyStreamNotifier();
            notifier = emptyNotifier;
            viewModel.Connect(emptyNotifier, null, new ConnectionSettings());
            terminalControl.Terminal = viewModel.Terminal;
            ChangeSizeAndCharNumber();

            if (viewModel.Terminal != null)
            {
                // The cursor moves back to the origin so the caret appears at the top left.
                viewModel.Terminal.CursorPos = new SSHResource.Resource.Point(0, 0);
            }

            EnsureDemoCaretVisible();
        }

        private void EnsureDemoCaretVisible()
        {
            // The caret is activated now and again after layout at Loaded priority, and focus is
            // taken again at that point.
            terminalControl.ActivateCaret();

            Dispatcher.BeginInvoke(new Action(() =>
            {
                Keyboard.Focus(terminalControl);
                terminalControl.Focus();
                terminalControl.ActivateCaret();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void ActivateDemoTerminalFocus()
        {
            Keyboard.Focus(terminalControl);
            terminalControl.Focus();
        }

        private void ChangeSizeAndCharNumber()
        {
            // Keeps a margin around the terminal, with 100 as the fallback size. For example, root
            // 850 by 625 gives 800 by 600, so charNumberH = (800-17)/7.14666 ≈ 109 and charNumberW
            // = 600/15.22333 ≈ 39; charNumberH comes from the width and charNumberW from the
            // height.
            terminalControl.Width = root.ActualWidth - 50 > 0 ? root.ActualWidth - 50 : 100;
            terminalControl.Height = root.ActualHeight - 25 > 0 ? root.ActualHeight - 25 : 100;
            var charNumberH = (int)((terminalControl.Width - 17) / 7.14666);
            var charNumberW = (int)(terminalControl.Height / (15.22333));
            viewModel.ChangeSize(charNumberH, charNumberW);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only the view model events are removed here; the connection and notifier are left
            // running.
            if (DataContext is SSHShellViewModel viewModel)
            {
                viewModel.Error -= ViewModel_Error;
                viewModel.DeviceChanged -= ViewModel_DeviceChanged;
            }
        }

        private sealed class EmptyStreamNotifier : IWindowStreamNotifier
        {
            private readonly MemoryStream _stream = new();

            public Stream Stream => _stream;

            public event EventHandler<SSHResource.Resource.DataAvailableEventArgs> DataAvailable { add { } remove { } }

            public void Start() { }

            public void Stop() => _stream.Dispose();
        }
    }
}
