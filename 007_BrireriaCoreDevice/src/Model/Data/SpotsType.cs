/*
 * Spot modes; without explicit values, IMMEDIATELY is 0, TIMING 1, DELAYED 2.
 */
namespace Brireria.Core.Device.Model.Data
{
    public enum SpotsType
    {
        IMMEDIATELY, TIMING, DELAYED
    }
    
}
