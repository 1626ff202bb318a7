/*
 * Callback signature taking a device serial number and a device action.
 */
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device;

public delegate void DeviceActionChangeCallback(string sn, DeviceAction deviceAction);
