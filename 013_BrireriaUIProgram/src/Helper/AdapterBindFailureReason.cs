/*
 * Reasons a GPU adapter bind can fail; None means no failure.
 */
namespace Brireria.UI.Program.Helper;

public enum AdapterBindFailureReason
{
    None = 0,
    DeviceCreateReturnedNull = 1,
    TextureOrSurfaceNull = 2,
    Exception = 3
}
