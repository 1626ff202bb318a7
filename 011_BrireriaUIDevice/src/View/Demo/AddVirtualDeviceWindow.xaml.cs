/*
 * Dialog that adds or edits a demo virtual device. A null model means add: confirm builds a new
 * DeviceModel with a generated serial, the demo IP from CommonAppConfig and an online-logged
 * status. A given model is edited in place. In both cases the name and screen size are validated
 * and written to the model. The model is then pushed to both DeviceManager and DeviceListService,
 * and the dialog returns DialogResult true.
 */
using System;
using System.Windows;
using Config;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View.Demo
{
    /// <summary>
    /// 演示模式下添加（deviceModel 为 null）或编辑一台虚拟设备：名称与屏幕宽高
    /// </summary>
    public partial class AddVirtualDeviceWindow : LifecycleWindow
    {
        private readonly DeviceModel? _deviceModel;

        public AddVirtualDeviceWindow(DeviceModel? deviceModel)
        {
            InitializeComponent();
            _deviceModel = deviceModel;
            if (deviceModel != null)
            {
                NameText.Text = deviceModel.AliasName;
                WidthText.Text = deviceModel.ScreenWidth.ToString();
                HeightText.Text = deviceModel.ScreenHeight.ToString();
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            var name = NameText.Text?.Trim();
            // The name is trimmed first, so a name of spaces alone fails. Width and height must
            // parse as integers above zero: "1920" passes, while "0" or "19.2" fails.
            if (string.IsNullOrEmpty(name)
                || !int.TryParse(WidthText.Text, out var width) || width <= 0
                || !int.TryParse(HeightText.Text, out var height) || height <= 0)
            {
                ErrorText.Text = ResourceDictionaryManager.GetResource("Device_VirtualDeviceInputError");
                ErrorText.Visibility = Visibility.Visible;
                return;
            }

            var device = _deviceModel ?? new DeviceModel
            {
                Sn = "VD" + Guid.NewGuid().ToString("N").Substring(0, 14).ToUpperInvariant(),
                DeviceType = DeviceType.VirtualDevice,
                IpAddress = CommonAppConfig.DemoVirtualDeviceIpAddress,
                Status = DeviceStatus.OnlineLogged,
                CreatedTime = DateTime.Now
            };
            device.AliasName = name;
            // Fills ProductName only when it is null, so an existing product name is kept.
            device.ProductName ??= name;
            device.ScreenWidth = width;
            device.ScreenHeight = height;
            device.UpdateTime = DateTime.Now;

            DeviceManager.Instance.AddOrUpdateDeviceModel(device);
            DeviceListService.Instance.AddOrUpdateDevice(device);
            NLogHelper.LogInfo($"虚拟设备{(_deviceModel == null ? "添加" : "编辑")}：{device.Sn} {name} {width}*{height}");
            // Setting DialogResult closes a window shown with ShowDialog and hands true back to
            // the caller.
            DialogResult = true;
        }
    }
}
