/*
 * Declares an empty class that has no members or behavior.
 */
namespace Brireria.Base.Utils.Models
{
    public class DeviceParams
    {}
}
