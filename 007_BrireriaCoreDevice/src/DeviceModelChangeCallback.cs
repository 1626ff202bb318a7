/*
 * Callback signature receiving the changed device model as its only argument.
 */
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device;

public delegate void DeviceModelChangeCallback(DeviceModel deviceModel);
