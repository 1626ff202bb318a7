/*
 * Keeps one real-time log window for the whole application and points it at the device the user
 * picks. ShowOrActivate creates the window and view model on first use, records the device,
 * subscribes to that device's status messages and passes the device on. While the window is open,
 * device tree selection messages switch the device the same way. Closing the window drops both
 * subscriptions, disposes the view model and clears all fields, so the next call starts fresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Base.MessageCenter;
using Brireria.Bll.Model.Device;
using Brireria.UI.Toolsmenu.RealTimeLog.View;
using Brireria.UI.Toolsmenu.RealTimeLog.ViewModel;
using brireria.Core.Device.Model.Device;

namespace Brireria.UI.Toolsmenu.RealTimeLog.Services
{
    public sealed class RealTimeLogWindowManager
    {
        private static readonly object SyncRoot = new object();
        private static RealTimeLogWindowManager? _instance;

        private RealTimeLogWindow? _window;
        private RealTimeLogWindowViewModel? _viewModel;
        private string? _currentDeviceStatusSubscriptionKey;
        private DeviceModel? _currentDevice;
        private bool _selectionSubscribed;
        /// <summary>
        /// True from Closing until Closed has finished, so ShowOrActivate ignores calls while the
        /// window is being torn down.
        /// </summary>
        private bool _isClosing;

        public static RealTimeLogWindowManager Instance
        {
            get
            {
                // Double-checked locking: the unlocked read skips the lock once the instance
                // exists. The second check under the lock stops two threads from creating separate
                // instances.
                if (_instance != null) return _instance;
                lock (SyncRoot)
                {
                    if (_instance == null)
                        _instance = new RealTimeLogWindowManager();
                }
                return _instance;
            }
        }

        private RealTimeLogWindowManager()
        {
        }

        public void ShowOrActivate(DeviceModel? device, Window? owner = null)
        {
            if (_isClosing) return;
            if (_window == null || _viewModel == null)
            {
                CreateAndShow(owner);
            }

            _currentDevice = device;
            RegisterCurrentDeviceStatus(device);
            _viewModel?.ApplySelectedDevice(device);
            ActivateExistingWindow();
        }

        private void CreateAndShow(Window? owner)
        {
            _viewModel = new RealTimeLogWindowViewModel();
            _window = new RealTimeLogWindow(_viewModel);
            _window.ApplyIndependentWindowSettings(owner);
            _viewModel.OwnerWindow = _window;

            _window.Closing += OnWindowClosing;
            _window.Closed += OnWindowClosed;

            SubscribeSelectionChanges();
            _window.Show();
            // Activation is also queued at Background priority, so it runs again after the
            // dispatcher has handled higher-priority work queued by Show.
            _window.Dispatcher.BeginInvoke(new Action(ActivateExistingWindow), DispatcherPriority.Background);
        }

        private void ActivateExistingWindow()
        {
            if (_window == null)
            {
                return;
            }

            if (_window.WindowState == WindowState.Minimized)
            {
                _window.WindowState = WindowState.Normal;
            }

            _window.Activate();
            // Switching Topmost on and then off brings the window to the front without leaving it
            // always on top.
            _window.Topmost = true;
            _window.Topmost = false;
            _window.Focus();
        }

        private void OnWindowClosing(object? sender, CancelEventArgs e)
        {
            _isClosing = true;
        }

        /// <summary>
        /// Detaches the handlers and subscriptions, disposes the view model and clears the
        /// references. _isClosing is reset last, so a later ShowOrActivate builds a new window.
        /// </summary>
        private void OnWindowClosed(object? sender, EventArgs e)
        {
            if (_window != null)
            {
                _window.Closing -= OnWindowClosing;
                _window.Closed -= OnWindowClosed;
            }

            UnsubscribeSelectionChanges();
            UnsubscribeCurrentDeviceStatus();
            _viewModel?.Dispose();
            _currentDevice = null;
            _window = null;
            _viewModel = null;
            _isClosing = false;
        }

        private void SubscribeSelectionChanges()
        {
            // The flag blocks repeated subscriptions. Unsubscribing first also removes any handler
            // that is still registered, so each selection is delivered only once.
            if (_selectionSubscribed) return;
            MessageCenter.Instance.Unsubscribe("SelectDeviceTreeItem", OnSelectDeviceTreeItemChanged);
            MessageCenter.Instance.Subscribe(
                "SelectDeviceTreeItem",
                OnSelectDeviceTreeItemChanged,
                runInUIThreadIfInvokedFromUIThread: true,
                dispatcherPriority: DispatcherPriority.ContextIdle,
                dispatchMode: MessageDispatchMode.Weak);
            _selectionSubscribed = true;
        }

        private void UnsubscribeSelectionChanges()
        {
            if (!_selectionSubscribed) return;
            MessageCenter.Instance.Unsubscribe("SelectDeviceTreeItem", OnSelectDeviceTreeItemChanged);
            _selectionSubscribed = false;
        }

        private void OnSelectDeviceTreeItemChanged(object? sender, MessageEventArgs message)
        {
            // A selection that is not a single device becomes null, which clears the view model's
            // device and drops the status subscription.
            var selectedDevice = TryExtractSelectedDevice(message.Data);
            _currentDevice = selectedDevice;
            RegisterCurrentDeviceStatus(selectedDevice);
            _viewModel?.ApplySelectedDevice(selectedDevice);
        }

        private void RegisterCurrentDeviceStatus(DeviceModel? device)
        {
            // The previous key is always dropped first, so at most one status topic is active. A
            // null device, or one with an empty Sn, gets none.
            UnsubscribeCurrentDeviceStatus();
            if (device == null || string.IsNullOrEmpty(device.Sn)) return;

            // The topic is specific to each device: an Sn of ABC gives "DeviceStatusChangedABC".
            _currentDeviceStatusSubscriptionKey = "DeviceStatusChanged" + device.Sn;
            MessageCenter.Instance.Subscribe(
                _currentDeviceStatusSubscriptionKey,
                OnCurrentDeviceStatusChanged,
                runInUIThreadIfInvokedFromUIThread: false,
                dispatcherPriority: DispatcherPriority.DataBind,
                dispatchMode: MessageDispatchMode.Weak);
        }

        private void UnsubscribeCurrentDeviceStatus()
        {
            if (string.IsNullOrEmpty(_currentDeviceStatusSubscriptionKey)) return;
            MessageCenter.Instance.Unsubscribe(_currentDeviceStatusSubscriptionKey, OnCurrentDeviceStatusChanged);
            _currentDeviceStatusSubscriptionKey = null;
        }

        private void OnCurrentDeviceStatusChanged(object? sender, MessageEventArgs message)
        {
            if (message.Data is not DeviceModel device || string.IsNullOrEmpty(device.Sn)) return;
            // Drops updates whose serial differs from the current device, such as a late message
            // for a device selected earlier.
            if (!string.Equals(_currentDevice?.Sn, device.Sn, StringComparison.Ordinal)) return;

            _currentDevice = device;
            _viewModel?.UpdateDeviceStatus(device);
        }

        private static DeviceModel? TryExtractSelectedDevice(object? selection)
        {
            // Accepts a DeviceModel, a tree device item, or a list that holds exactly one tree
            // device item. Any other value, including a list with several items, yields null.
            return selection switch
            {
                DeviceModel device => device,
                TreeDeviceItemModel treeDevice => treeDevice.DeviceModel,
                TreeItemModel treeItem when treeItem is TreeDeviceItemModel treeDevice => treeDevice.DeviceModel,
                List<TreeItemModel> treeItems when treeItems.Count == 1 && treeItems[0] is TreeDeviceItemModel treeDevice => treeDevice.DeviceModel,
                List<TreeDeviceItemModel> treeDevices when treeDevices.Count == 1 => treeDevices[0].DeviceModel,
                _ => null
            };
        }
    }
}
