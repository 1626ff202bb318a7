/*
 * Holds one node of the device-group tree: Pid links a group to its parent, and Level, OrderIndex,
 * Expand and IsEditting hold its place and display state.
 */
using brireria.Core.Device.Model.Device;
using System;

namespace brireria.Core.Device.Model.Device;

public class DeviceGroupModel
{
    public DeviceGroupModel()
    {
        // Id is still null at this point, so each new group gets a fresh GUID string.
        Id = (string.IsNullOrEmpty(Id)) ? Guid.NewGuid().ToString() : Id;
        Pid = "";
        Name = "";
    }

    public string Id { get; set; }

    public string Pid { get; set; }

    public string Name { get; set; }

    public int Level { get; set; }

    public bool Expand { get; set; }

    public int OrderIndex { get; set; }

    public DateTime CreatedTime { get; set; }

    public DateTime UpdateTime { get; set; }


    public bool IsEditting { get; set; }

    public GroupType GroupType { get; set; }

}
