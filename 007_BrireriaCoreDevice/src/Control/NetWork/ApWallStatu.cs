/*
 * Holds one boolean state flag carried by the wall-status get and set calls.
 */
using Newtonsoft.Json;

namespace brireria.Core.Device.Control.NetWork;

public class ApWallStatu
{
    public bool state { get; set; }
}
