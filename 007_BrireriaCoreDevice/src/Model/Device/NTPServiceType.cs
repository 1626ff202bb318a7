namespace Brireria.Core.Device.Model.Device
{
    /// <summary>
    /// Values depend on position; CareService is 2.
    /// </summary>
    public enum NTPServiceType
    {
        Service,
        Device,
        CareService
    }
}
