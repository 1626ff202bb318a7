/*
 * Keeps four device-count properties for the view in step with messages published through
 * MessageCenter under four "DeviceStateChanged_" keys. The constructor subscribes one handler per
 * key, and the finalizer removes the same four key and handler pairs. Each handler copies the
 * message payload into its property only when the payload is a boxed int, so any other payload
 * leaves the previous count in place. Tree selection changes have no effect, because the override
 * is empty.
 */
using Base.MessageCenter;
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Win32;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.Models;
using Brireria.UI.Device.ViewModel;
using brireria.Core.Device.Model.Device;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace Brireria.UI.Device.ViewModel
{
    public class ScreenSelectedEmptyViewModel : UiDeviceSelectedViewModel
    {
        private int _allCount;
        public int AllCount
        {
            get { return _allCount; }
            set { SetProperty(ref _allCount, value); }
        }
        private int _onlineLoggedCount;
        public int OnlineLoggedCount
        {
            get { return _onlineLoggedCount; }
            set { SetProperty(ref _onlineLoggedCount, value); }
        }
        private int _onlineNotLoggedCount;
        public int OnlineNotLoggedCount
        {
            get { return _onlineNotLoggedCount; }
            set { SetProperty(ref _onlineNotLoggedCount, value); }
        }
        private int _offlineCount;
        public int OfflineCount
        {
            get { return _offlineCount; }
            set { SetProperty(ref _offlineCount, value); }
        }
        /// <summary>
        /// Passes false to the base view model's constructor. What that flag controls is decided in
        /// UiDeviceSelectedViewModel.
        /// </summary>
        public ScreenSelectedEmptyViewModel() :base(false)
        {
            // Each key is bound to exactly one handler, and the finalizer uses the same key and
            // delegate so each unsubscribe matches its subscribe.
            MessageCenter.Instance.Subscribe("DeviceStateChanged_AllCount", OnAllCountAction);
            MessageCenter.Instance.Subscribe("DeviceStateChanged_OnlineLoggedCount", OnOnlineLoggedCountAction);
            MessageCenter.Instance.Subscribe("DeviceStateChanged_OnlineNotLoggedCount", OnOnlineNotLoggedCountAction);
            MessageCenter.Instance.Subscribe("DeviceStateChanged_OfflineCount", OnOfflineAction);
        }

        /// <summary>
        /// Runs on the finalizer thread when the garbage collector reclaims the instance, not when
        /// the view closes.
        /// </summary>
        ~ScreenSelectedEmptyViewModel()
        {
            MessageCenter.Instance.Unsubscribe("DeviceStateChanged_AllCount", OnAllCountAction);
            MessageCenter.Instance.Unsubscribe("DeviceStateChanged_OnlineLoggedCount", OnOnlineLoggedCountAction);
            MessageCenter.Instance.Unsubscribe("DeviceStateChanged_OnlineNotLoggedCount", OnOnlineNotLoggedCountAction);
            MessageCenter.Instance.Unsubscribe("DeviceStateChanged_OfflineCount", OnOfflineAction);
        }

        /// <summary>
        /// The pattern match filters the payload. For example, Data = 12 sets AllCount to 12, while
        /// Data = "12", a long or null changes nothing.
        /// </summary>
        private void OnAllCountAction(object? sender, MessageEventArgs message)
        {
            if (message.Data is int val)
            {
                AllCount = val;
            }
        }

        private void OnOnlineLoggedCountAction(object? sender, MessageEventArgs message)
        {
            if (message.Data is int val)
            {
                OnlineLoggedCount = val;
            }
        }

        private void OnOnlineNotLoggedCountAction(object? sender, MessageEventArgs message)
        {
            if (message.Data is int val)
            {
                OnlineNotLoggedCount = val;
            }
        }

        private void OnOfflineAction(object? sender, MessageEventArgs message)
        {
            if (message.Data is int val)
            {
                OfflineCount = val;
            }
        }

        /// <summary>
        /// Selecting a tree item does not touch any of the counts shown by this view model.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {

        }
    }
}
