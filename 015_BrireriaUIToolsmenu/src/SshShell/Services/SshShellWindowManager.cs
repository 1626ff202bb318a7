/*
 * Keeps a single SSH shell window alive, creating it on the first request and reusing and
 * activating it afterwards, and ties it to the device picked in the device tree. Device switches,
 * clears and status-driven disconnects all pass through a one-slot semaphore so only one session
 * change runs at a time. Auto-connect runs as a cancellable background task that prepares SSH on
 * the device, waits a settle delay, resolves a password and connects. Shared fields are checked
 * again after every await, because closing or a newer selection may have changed them in the
 * meantime. Closing raises _isClosing and cancels auto-connect; Closed unsubscribes, resets all
 * state and disposes the view model in the background.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Base.MessageCenter;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Device;
using Brireria.UI.Toolsmenu.SshShell.Models;
using Brireria.UI.Toolsmenu.SshShell.View;
using Brireria.UI.Toolsmenu.SshShell.ViewModel;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    /// <summary>
    /// Singleton window manager for the independent SSH shell.
    /// Ensures at most ONE instance exists; opening for the same or
    /// different device just activates / switches the existing window.
    /// </summary>
    public sealed class SshShellWindowManager
    {
        /// <summary>
        /// Lock object for the double-checked creation of _instance in Instance.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static SshShellWindowManager _instance;

        /// <summary>
        /// Used for the PrepareAsync call in TryAutoConnectAsync; the support check goes through
        /// the static IsDeviceSshSupported instead.
        /// </summary>
        private readonly SshShellDevicePreparer _devicePreparer = new SshShellDevicePreparer();
        /// <summary>
        /// Initial and maximum count of 1, so at most one of SwitchToDeviceCoreAsync,
        /// ClearCurrentDeviceCoreAsync or DisconnectCurrentSessionAsync runs at a time; each
        /// releases it in a finally block.
        /// </summary>
        private readonly SemaphoreSlim _sessionTransitionLock = new SemaphoreSlim(1, 1);

        private SshShellWindow _window;
        private SshShellWindowViewModel _viewModel;
        /// <summary>
        /// True from the Closing event until the end of the Closed handler; while set, every public
        /// and handler entry point returns early.
        /// </summary>
        private bool _isClosing;
        /// <summary>
        /// Replaced on each StartAutoConnect and set to null after cancellation, so a null value
        /// means no auto-connect is pending.
        /// </summary>
        private CancellationTokenSource _autoConnectCts;
        /// <summary>
        /// Holds "DeviceStatusChanged" plus the serial of the current device; null means no status
        /// subscription is active.
        /// </summary>
        private string _currentDeviceStatusSubscriptionKey;
        /// <summary>
        /// Compared only by its Sn, ordinally, through IsCurrentDevice; both the selection path and
        /// the status handler replace it.
        /// </summary>
        private DeviceModel _currentDevice;
        /// <summary>
        /// Keeps the selection handler from being subscribed twice when CreateAndShow runs again
        /// after a close.
        /// </summary>
        private bool _selectionSubscribed;

        /// <summary>
        /// Private, so Instance is the only way to obtain the manager.
        /// </summary>
        private SshShellWindowManager()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static SshShellWindowManager Instance
        {
            get
            {
                // The first check skips the lock once the instance exists.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        // The second check inside the lock makes two threads that both passed the
                        // first check create only one instance.
                        if (_instance == null)
                            _instance = new SshShellWindowManager();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Opens or activates the SSH shell window with the specified device context.
        /// </summary>
        /// <param name="device">The target device (may be null for empty state).</param>
        /// <param name="owner">The owner window (optional).</param>
        public void ShowOrActivate(DeviceModel device, Window owner = null)
        {
            // Requests that arrive between Closing and Closed are dropped rather than reviving a
            // window that is being torn down.
            if (_isClosing)
                return;

            // With a window already open, a null device keeps the current device and only brings
            // the window forward.
            if (_window != null && _viewModel != null)
            {
                if (device != null)
                {
                    SwitchToDevice(device);
                }
                ActivateExistingWindow();
                return;
            }

            // For a new window, a null device goes through ClearCurrentDevice, so the fresh view
            // model starts with no device context.
            CreateAndShow(owner);

            if (device != null)
            {
                SwitchToDevice(device);
            }
            else
            {
                ClearCurrentDevice();
            }
        }

        /// <summary>
        /// Creates the window and shows it.
        /// </summary>
        private void CreateAndShow(Window owner)
        {
            _viewModel = new SshShellWindowViewModel();
            _viewModel.ShouldFocusAfterNextSuccessfulConnect = true;
            // A reconnect request from the view model runs SwitchToDevice again for the stored
            // device.
            _viewModel.ReconnectRequested += OnReconnectRequested;
            _window = new SshShellWindow(_viewModel);

            _window.ApplyIndependentWindowSettings(owner);

            _window.Closing += OnWindowClosing;
            _window.Closed += OnWindowClosed;

            // Subscribing before Show means a selection made while the window opens is
            // delivered into an existing view model.
            SubscribeSelectionChanges();

            _window.Show();

            // Posted at Background priority so activation runs after the work queued by Show at
            // higher priorities.
            UiDispatcherHelper.Post(() => ActivateExistingWindow(), DispatcherPriority.Background);
        }

        /// <summary>
        /// Brings the existing window to the foreground.
        /// </summary>
        private void ActivateExistingWindow()
        {
            if (_window == null)
                return;

            // A minimized window is restored first so that Activate and Focus act on a visible
            // window.
            if (_window.WindowState == WindowState.Minimized)
                _window.WindowState = WindowState.Normal;

            _window.Activate();
            // Setting Topmost on and then straight off lifts the window above other windows
            // without leaving it pinned on top.
            _window.Topmost = true;
            _window.Topmost = false;
            _window.Focus();
        }

        /// <summary>
        /// Handles the Closing event.
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels auto-connect as early as possible; exceptions are swallowed, for example
            // when the source has already been disposed. Full cleanup waits for Closed.
            _isClosing = true;
            try { _autoConnectCts?.Cancel(); } catch { }
        }

        /// <summary>
        /// Handles the Closed event.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Captured before the fields are cleared so the background cleanup still gets this
            // instance.
            SshShellWindowViewModel vm = _viewModel;

            if (_window != null)
            {
                _window.Closing -= OnWindowClosing;
                _window.Closed -= OnWindowClosed;
            }

            // Cancel and dispose are both wrapped because the source may already be disposed by
            // CancelAutoConnect.
            try { _autoConnectCts?.Cancel(); _autoConnectCts?.Dispose(); } catch { }
            _autoConnectCts = null;

            UnsubscribeSelectionChanges();
            UnsubscribeCurrentDeviceStatus();
            _currentDevice = null;

            if (vm != null)
            {
                vm.ReconnectRequested -= OnReconnectRequested;
                // Fire-and-forget so the Closed handler does not block on the disconnect; failures
                // are logged inside CleanupViewModelAsync.
                _ = CleanupViewModelAsync(vm);
            }

            _window = null;
            _viewModel = null;
            // Reset last, so the next ShowOrActivate creates a new window instead of returning
            // early.
            _isClosing = false;
        }

        /// <summary>
        /// Cleans up the ViewModel.
        /// </summary>
        private static async Task CleanupViewModelAsync(SshShellWindowViewModel viewModel)
        {
            try
            {
                // ConfigureAwait(false) is used because nothing after the await touches the window
                // or UI state.
                await viewModel.DisconnectAndDisposeAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("SSH window cleanup failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Subscribes to select device tree item.
        /// </summary>
        private void SubscribeSelectionChanges()
        {
            if (_selectionSubscribed)
                return;

            // Any earlier registration of this same handler is removed first, so repeated
            // subscriptions never stack.
            MessageCenter.Instance.Unsubscribe("SelectDeviceTreeItem", OnSelectDeviceTreeItemChanged);
            MessageCenter.Instance.Subscribe(
                "SelectDeviceTreeItem",
                OnSelectDeviceTreeItemChanged,
                runInUIThreadIfInvokedFromUIThread: true,
                dispatcherPriority: DispatcherPriority.ContextIdle,
                dispatchMode: MessageDispatchMode.UiThreadAsync);
            _selectionSubscribed = true;
        }

        /// <summary>
        /// Unsubscribes from select device tree item.
        /// </summary>
        private void UnsubscribeSelectionChanges()
        {
            if (!_selectionSubscribed)
                return;

            MessageCenter.Instance.Unsubscribe("SelectDeviceTreeItem", OnSelectDeviceTreeItemChanged);
            _selectionSubscribed = false;
        }

        /// <summary>
        /// Handles the selected device tree item changed.
        /// </summary>
        private void OnSelectDeviceTreeItemChanged(object sender, MessageEventArgs message)
        {
            // Any selection that does not resolve to exactly one device clears the current device;
            // for example a list of two tree items yields null and disconnects.
            DeviceModel device = TryExtractSelectedDevice(message.Data);
            if (device == null)
            {
                ClearCurrentDevice();
                return;
            }

            SwitchToDevice(device);
        }

        /// <summary>
        /// Handles the reconnect.
        /// </summary>
        private void OnReconnectRequested(object sender, EventArgs e)
        {
            // The fast path in SwitchToDeviceCoreAsync returns early if the session is still
            // connected or connecting; otherwise auto-connect restarts for the same device.
            DeviceModel device = _currentDevice;
            if (device == null || _isClosing)
                return;

            SwitchToDevice(device);
        }

        /// <summary>
        /// Switches to the device.
        /// </summary>
        private void SwitchToDevice(DeviceModel device)
        {
            // Devices without a serial are ignored because Sn is the only key used to tell devices
            // apart.
            if (_isClosing || _viewModel == null || string.IsNullOrEmpty(device.Sn))
                return;

            _ = SwitchToDeviceCoreAsync(device);
        }

        /// <summary>
        /// Executes the switch to device core asynchronously.
        /// </summary>
        private async Task SwitchToDeviceCoreAsync(DeviceModel device)
        {
            // The awaits here resume on the caller's context, so the field updates below stay on
            // the UI thread with the status handler; view model updates still go through the dispatcher.
            await _sessionTransitionLock.WaitAsync();
            try
            {
                // Checked again after waiting for the lock, since the window may have closed while
                // this call was queued.
                if (_isClosing || _viewModel == null)
                    return;

                // Ordinal comparison on Sn; with no current device, any new serial counts as a
                // change. Example: current "A", new "A" gives false, so no disconnect.
                bool deviceChanged = !string.Equals(_currentDevice?.Sn, device.Sn, StringComparison.Ordinal);
                _currentDevice = device;
                // Re-registered even for the same device, which replaces the previous status
                // subscription.
                RegisterCurrentDeviceStatus(device);

                // Same device, online-logged in both the model and the view model, with a session
                // live or connecting: only the availability display is refreshed and no reconnect
                // happens.
                if (!deviceChanged && device.Status == DeviceStatus.OnlineLogged &&
                    _viewModel.DeviceStatus == DeviceStatus.OnlineLogged && (_viewModel.IsSshConnected || _viewModel.IsConnecting))
                {
                    UiDispatcherHelper.Invoke(
                        () => _viewModel.UpdateDeviceAvailability(device.Status),
                        DispatcherPriority.Normal);
                    return;
                }

                // Cancelled before the disconnect so an attempt for the old device cannot finish
                // connecting afterwards.
                CancelAutoConnect();

                if (deviceChanged)
                {
                    try
                    {
                        await _viewModel.DisconnectAsync();
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogWarn("SSH disconnect while switching device failed: " + ex.Message);
                    }
                }

                // Checked again after the disconnect await, because the window may have closed or
                // the current device may have changed.
                if (_isClosing || _viewModel == null || !IsCurrentDevice(device))
                    return;

                UiDispatcherHelper.Invoke(() =>
                {
                    // The context is rebuilt only on a device change or when none exists yet, so a
                    // reselect of the same device keeps the existing context.
                    if (deviceChanged || _viewModel.DeviceContext == null)
                        _viewModel.ApplyDeviceContext(BuildContext(device));

                    // Raised here so the UI shows connecting at once, before the background
                    // auto-connect task posts its own update.
                    if (device.Status == DeviceStatus.OnlineLogged)
                        _viewModel.IsConnecting = true;
                    _viewModel.UpdateDeviceAvailability(device.Status);
                }, DispatcherPriority.Normal);

                // Devices that are not online-logged stay selected without a session; the status
                // handler starts the connect once they become OnlineLogged.
                if (device.Status == DeviceStatus.OnlineLogged)
                    StartAutoConnect(device);
            }
            finally
            {
                _sessionTransitionLock.Release();
            }
        }

        /// <summary>
        /// Clears the current device.
        /// </summary>
        private void ClearCurrentDevice()
        {
            if (_isClosing || _viewModel == null)
                return;

            _ = ClearCurrentDeviceCoreAsync();
        }

        /// <summary>
        /// Executes the clear current device core asynchronously.
        /// </summary>
        private async Task ClearCurrentDeviceCoreAsync()
        {
            await _sessionTransitionLock.WaitAsync();
            try
            {
                // Auto-connect, the status subscription and the stored device are all dropped
                // before the disconnect, so status events arriving meanwhile can no longer restart
                // a connection.
                CancelAutoConnect();
                UnsubscribeCurrentDeviceStatus();
                _currentDevice = null;

                if (_viewModel == null)
                    return;

                try
                {
                    // After ConfigureAwait(false) the rest may run off the UI thread, which is why
                    // the context clear below goes through the dispatcher.
                    await _viewModel.DisconnectAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogWarn("SSH disconnect while clearing device failed: " + ex.Message);
                }

                if (_isClosing || _viewModel == null)
                    return;

                UiDispatcherHelper.Invoke(
                    () => _viewModel.ClearDeviceContext(),
                    DispatcherPriority.Normal);
            }
            finally
            {
                _sessionTransitionLock.Release();
            }
        }

        /// <summary>
        /// Registers the current device status.
        /// </summary>
        private void RegisterCurrentDeviceStatus(DeviceModel device)
        {
            // Only one device status subscription is kept at a time.
            UnsubscribeCurrentDeviceStatus();

            // The key is per serial, so only status messages for this device reach the handler.
            _currentDeviceStatusSubscriptionKey = "DeviceStatusChanged" + device.Sn;
            MessageCenter.Instance.Subscribe(
                _currentDeviceStatusSubscriptionKey,
                OnCurrentDeviceStatusChanged,
                runInUIThreadIfInvokedFromUIThread: false,
                dispatcherPriority: DispatcherPriority.DataBind,
                dispatchMode: MessageDispatchMode.UiThreadAsync);
        }

        /// <summary>
        /// Unsubscribes from current device status.
        /// </summary>
        private void UnsubscribeCurrentDeviceStatus()
        {
            // A null or empty key means nothing is subscribed, so repeated calls are harmless.
            if (string.IsNullOrEmpty(_currentDeviceStatusSubscriptionKey))
                return;

            MessageCenter.Instance.Unsubscribe(_currentDeviceStatusSubscriptionKey, OnCurrentDeviceStatusChanged);
            _currentDeviceStatusSubscriptionKey = null;
        }

        /// <summary>
        /// Handles the current device status changed.
        /// </summary>
        private void OnCurrentDeviceStatusChanged(object sender, MessageEventArgs message)
        {
            object payload = message.Data;
            DeviceModel device = payload as DeviceModel;
            if (device == null || string.IsNullOrEmpty(device.Sn))
                return;

            // Messages for a device other than the current one are ignored; a matching one
            // replaces the stored model with the latest data.
            if (!string.Equals(_currentDevice?.Sn, device.Sn, StringComparison.Ordinal))
                return;

            _currentDevice = device;

            if (_viewModel != null)
            {
                UiDispatcherHelper.Post(() =>
                    _viewModel.UpdateDeviceAvailability(device.Status),
                    DispatcherPriority.Normal);
            }

            // Only a transition into OnlineLogged starts auto-connect; OnlineLogged followed by
            // OnlineLogged (for example a refreshed model) returns without restarting a running
            // session.
            if (device.Status == DeviceStatus.OnlineLogged)
            {
                DeviceModel oldDevice = message.OldData as DeviceModel;
                if (oldDevice != null && oldDevice.Status == DeviceStatus.OnlineLogged)
                {
                    return;
                }

                StartAutoConnect(device);
                return;
            }

            // Any other status cancels a pending attempt and closes the session under the
            // transition lock.
            CancelAutoConnect();
            _ = DisconnectCurrentSessionAsync();
        }

        /// <summary>
        /// Executes the disconnect current session asynchronously.
        /// </summary>
        private async Task DisconnectCurrentSessionAsync()
        {
            // Taking the lock keeps this disconnect from interleaving with a device switch or
            // clear.
            await _sessionTransitionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_viewModel == null || _isClosing)
                    return;

                await _viewModel.DisconnectAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                NLogHelper.LogWarn("SSH disconnect failed: " + ex.Message);
            }
            finally
            {
                _sessionTransitionLock.Release();
            }
        }

        /// <summary>
        /// Executes the try extract selected device operation.
        /// </summary>
        private static DeviceModel TryExtractSelectedDevice(object selection)
        {
            // Accepts a device, a tree device item, or a list holding exactly one device item;
            // anything else, including null or multi-selections, gives null.
            switch (selection)
            {
                case DeviceModel device:
                    return device;
                case TreeDeviceItemModel treeDevice:
                    return treeDevice.DeviceModel;
                case TreeItemModel treeItem when treeItem is TreeDeviceItemModel treeDeviceItem:
                    return treeDeviceItem.DeviceModel;
                case List<TreeItemModel> treeItems when treeItems.Count == 1 && treeItems[0] is TreeDeviceItemModel treeDeviceItem:
                    return treeDeviceItem.DeviceModel;
                case List<TreeDeviceItemModel> treeDeviceItems when treeDeviceItems.Count == 1:
                    return treeDeviceItems[0].DeviceModel;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Determines whether current device.
        /// </summary>
        private bool IsCurrentDevice(DeviceModel device)
        {
            // Matches on serial only, ordinally, so a newer model object for the same device still
            // counts as current.
            return string.Equals(_currentDevice?.Sn, device.Sn, StringComparison.Ordinal);
        }

        /// <summary>
        /// Starts the auto connect.
        /// </summary>
        private void StartAutoConnect(DeviceModel device)
        {
            // The previous attempt is always cancelled first, so only the newest token source is
            // live.
            CancelAutoConnect();

            if (_viewModel != null && !_isClosing && IsCurrentDevice(device))
            {
                UiDispatcherHelper.Post(() =>
                {
                    // Checked again inside the posted action, because the window or the selection
                    // may have changed before it runs.
                    if (_viewModel != null && !_isClosing && IsCurrentDevice(device))
                        _viewModel.IsConnecting = true;
                }, DispatcherPriority.Normal);
            }

            _autoConnectCts = new CancellationTokenSource();
            // Fire-and-forget; TryAutoConnectAsync handles all of its own exceptions.
            _ = TryAutoConnectAsync(device, _autoConnectCts.Token);
        }

        /// <summary>
        /// Cancels the auto connect.
        /// </summary>
        private void CancelAutoConnect()
        {
            try
            {
                // Cancel comes before Dispose so a running attempt observes cancellation;
                // exceptions from a source that is already disposed are ignored.
                _autoConnectCts?.Cancel();
                _autoConnectCts?.Dispose();
            }
            catch
            {
                // Ignore disposal race.
            }

            _autoConnectCts = null;
        }

        /// <summary>
        /// Builds the context.
        /// </summary>
        private static SshShellDeviceContext BuildContext(DeviceModel device)
        {
            // Null device fields become empty strings so the view model never receives null text.
            return new SshShellDeviceContext
            {
                DeviceName = device.AliasName ?? string.Empty,
                DeviceSn = device.Sn ?? string.Empty,
                IpAddress = device.IpAddress ?? string.Empty,
                IsSshSupported = SshShellDevicePreparer.IsDeviceSshSupported(device),
                IsOnlineLogged = device.Status == DeviceStatus.OnlineLogged
            };
        }

        /// <summary>
        /// Post-SSH-prepare settle delay before TCP SSH dial.
        /// </summary>
        private const int PostPrepareSettleMs = 600;

        /// <summary>
        /// Tries the auto connect asynchronously.
        /// </summary>
        private async Task TryAutoConnectAsync(DeviceModel device, CancellationToken cancellationToken)
        {
            // Checks run from cheapest to most costly: local state, SSH support, demo device,
            // login status, then device preparation, settle delay, password and connect.
            try
            {
                if (_viewModel == null || _isClosing)
                    return;

                // Throws OperationCanceledException, which is caught below and ends the attempt
                // silently.
                cancellationToken.ThrowIfCancellationRequested();

                if (!IsCurrentDevice(device))
                    return;

                UiDispatcherHelper.Post(() =>
                {
                    if (_viewModel != null && IsCurrentDevice(device))
                        _viewModel.IsConnecting = true;
                }, DispatcherPriority.Normal);

                // Support, demo and login checks all finish with a status message only, without
                // contacting the device.
                if (!SshShellDevicePreparer.IsDeviceSshSupported(device))
                {
                    SafeSetStatus($"Device '{device.AliasName}' does not support SSH.");
                    return;
                }

                // Demo mode: virtual device, skip SSH entirely.
                if (device.DeviceType == DeviceType.VirtualDevice)
                {
                    SafeSetStatus("Demo mode - virtual device, SSH not available.");
                    return;
                }

                if (device.Status != DeviceStatus.OnlineLogged)
                {
                    SafeSetStatus($"Device not ready (status: {device.Status}). Login first.");
                    return;
                }

                SafeSetStatus("Preparing SSH service...");
                // The device callback gets up to 5000 ms; the token also cancels the wait when the
                // device switches or the window closes.
                SshShellDevicePreparer.PrepareResult prepareResult = await _devicePreparer
                    .PrepareAsync(device, callbackTimeoutMs: 5000, cancellationToken)
                    .ConfigureAwait(false);

                if (_isClosing || _viewModel == null)
                    return;

                // The four listed results stop with a status message; any other result goes on to
                // connect.
                switch (prepareResult)
                {
                    case SshShellDevicePreparer.PrepareResult.NeedLogin:
                        SafeSetStatus("Device logged out during preparation.");
                        return;
                    case SshShellDevicePreparer.PrepareResult.NotSupported:
                        SafeSetStatus("Device does not support SSH.");
                        return;
                    case SshShellDevicePreparer.PrepareResult.PrepareFailed:
                        SafeSetStatus("Failed to enable SSH service.");
                        return;
                    case SshShellDevicePreparer.PrepareResult.DemoMode:
                        SafeSetStatus("Demo mode - SSH skipped.");
                        return;
                }

                if (_isClosing || _viewModel == null)
                    return;

                cancellationToken.ThrowIfCancellationRequested();
                // Waits PostPrepareSettleMs (600 ms) after preparation; cancellation during the
                // wait ends the attempt through the OperationCanceledException handler.
                await Task.Delay(PostPrepareSettleMs, cancellationToken).ConfigureAwait(false);

                if (_isClosing || _viewModel == null)
                    return;

                if (!IsCurrentDevice(device))
                    return;

                // The password is resolved for each attempt from the device being connected.
                string connectPassword = SshShellPasswordResolver.Resolve(device);

                SafeSetStatus($"Connecting to {device.IpAddress}...");
                await _viewModel.ConnectAsync(connectPassword, cancellationToken).ConfigureAwait(false);

                if (_isClosing || _viewModel == null)
                    return;

                // If the selection moved to another device during the connect, the new session is
                // closed instead of being kept.
                if (!IsCurrentDevice(device))
                {
                    await _viewModel.DisconnectAsync().ConfigureAwait(false);
                    return;
                }

                SafeSetStatus($"Connected to {device.AliasName} ({device.IpAddress})");
                NLogHelper.LogInfo($"SSH connected to {device.AliasName} ({device.IpAddress})");
            }
            catch (OperationCanceledException)
            {
                // Cancellation is expected on device switch or close, so no status message or log
                // entry is written.
                return;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("SSH connect failed: " + ex.Message, ex);
                SafeSetStatus("Connection failed: " + ex.Message);
            }
            finally
            {
                // IsConnecting is cleared only when this device is still current, so an older
                // attempt cannot clear the flag of a newer one.
                UiDispatcherHelper.Post(() =>
                {
                    if (_viewModel != null && IsCurrentDevice(device))
                        _viewModel.IsConnecting = false;
                }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Safely sets the status.
        /// </summary>
        private void SafeSetStatus(string text)
        {
            // Copied to a local so a concurrent close that nulls the field cannot change the
            // instance used below; the text goes to both the current status and the history.
            SshShellWindowViewModel vm = _viewModel;
            if (vm == null || _isClosing)
                return;

            vm.SetStatusMessageSafe(text);
            vm.AppendStatusHistoryMessageSafe(text);
        }
    }
}
