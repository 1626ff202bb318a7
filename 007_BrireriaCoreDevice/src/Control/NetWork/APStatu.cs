/*
 * Holds one boolean flag that GetApStatu and SetApStatu pass through their result callbacks.
 */
#nullable enable
namespace brireria.Core.Device.Control.NetWork;

public class APStatu
{
    public bool enable { get; set; }
}
