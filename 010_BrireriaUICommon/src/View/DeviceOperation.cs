namespace Brireria.UI.Common.View
{
    /// <summary>
    /// One failed terminal of a batch operation, as the batch detail window lists it.
    /// </summary>
    public class DeviceOperation
    {
        public string DeviceName { get; set; } = string.Empty;

        public string FailureReason { get; set; } = string.Empty;
    }
}
