/*
 * Stages of a log compression job: in progress, completed or failed.
 */
namespace Brireria.Core.Device.Log.Model
{
    public enum CompressStatus
    {
        COMPRESSING,
        COMPLETED,
        FAILED
    }
}
