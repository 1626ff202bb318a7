/*
 * Batch publish dialog: lists the logged-in online devices with a check box each, pre-checking the
 * one whose serial matches the passed device. Publishing sends the stored copy of the program to
 * every checked device under one shared batch id, first recording it as that device's related
 * program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BLL.Program;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Model.Data;

namespace Brireria.UI.Program.View
{
    /// <summary>
    /// 批量发布：列出已登录的终端（当前终端默认勾选），把节目发布到勾选的每一台，
    /// 同一批次共用一个批次号；与单台发布一样先写设备关联节目，发布库中保存的节目。
    /// 至少发布一台时 DialogResult 为 true。
    /// </summary>
    public partial class BatchPublishWindow : Window
    {
        private readonly PlayListData _playList;

        private readonly List<DeviceItem> _devices;

        public BatchPublishWindow(DeviceModel deviceModel, PlayListData playList)
        {
            InitializeComponent();
            _playList = playList;
            Title = ResourceDictionaryManager.GetResource("BatchPublish", "Batch publish");
            PublishButton.Content = ResourceDictionaryManager.GetResource("Publish", "Publish");
            CancelButton.Content = ResourceDictionaryManager.GetResource("Cancel", "Cancel");
            // With a null deviceModel no serial matches, so every device starts unchecked.
            _devices = DeviceManager.Instance.QueryDeviceModels(d => d.Status == DeviceStatus.OnlineLogged)
                .Select(d => new DeviceItem(d) { IsChecked = d.Sn == deviceModel?.Sn })
                .ToList();
            DeviceList.ItemsSource = _devices;
        }

        private void BtnPublish_Click(object sender, RoutedEventArgs e)
        {
            var targets = _devices.Where(d => d.IsChecked).Select(d => d.Device).ToList();
            // With nothing checked or no program, the click does nothing and the dialog stays
            // open.
            if (targets.Count == 0 || _playList == null)
            {
                return;
            }
            var service = NormalSingleton<PlayListService>.Instance;
            // The saved version from the store is preferred; the passed object is used only when
            // the store has no program with that Uuid.
            var program = service.GetPlayListDataByUuid(_playList.Uuid) ?? _playList;
            var batchId = Guid.NewGuid().ToString();
            foreach (var device in targets)
            {
                service.UpdateDeviceRelatedProgram(device.Sn, _playList.Uuid, 0);
                Brireria.Core.Program.Publish.Publish.StartPublish(device, program, batchId);
            }
            // Setting DialogResult closes the dialog once the loop has run for at least one
            // device.
            DialogResult = true;
        }

        /// <summary>一台终端及是否勾选</summary>
        public class DeviceItem
        {
            public DeviceItem(DeviceModel device)
            {
                Device = device;
            }

            public DeviceModel Device { get; }

            /// <summary>
            /// Shows the serial alone when there is no alias, otherwise the alias followed by the
            /// serial in parentheses.
            /// </summary>
            public string Name => string.IsNullOrEmpty(Device.AliasName) ? Device.Sn : $"{Device.AliasName} ({Device.Sn})";

            public bool IsChecked { get; set; }
        }
    }
}
