/*
 * Result of prefetching play logs; the explicit values 0 to 3 keep the integer codes stable.
 */
namespace Brireria.Core.Device.DownLoadLog.PlayLog
{
    public enum PlayLogPrefetchStatus
    {
        Success = 0,
        Empty = 1,
        Timeout = 2,
        Failed = 3
    }
}
