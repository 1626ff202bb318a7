/*
 * Measures how long the right-hand page takes to become ready after a device is selected.
 * StartSelection stores a new trace id, the timestamp and the old and new serial numbers under a
 * lock, and returns a log entry with zero elapsed time. MarkRightPageReady, called afterwards,
 * returns an entry with the milliseconds since that selection. Only the latest selection is kept.
 */
using System;

namespace Brireria.Core.Device.Diagnostics
{
    public sealed record DeviceSelectionTimingLog(
        string EventName,
        string SwitchTraceId,
        DateTime Timestamp,
        double ElapsedMs,
        string OldSn,
        string NewSn,
        string PageType = null)
    {
        public string ToMessage()
        {
            // ElapsedMs is not part of the message; null serial numbers and page type print as
            // "-".
            return $"[PerfTiming][{EventName}] switchTraceId={SwitchTraceId} ts={Timestamp:O} oldSn={OldSn ?? "-"} newSn={NewSn ?? "-"} pageType={PageType ?? "-"}";
        }
    }

    public sealed class DeviceSelectionTimingTracker
    {
        public static DeviceSelectionTimingTracker Instance { get; } = new DeviceSelectionTimingTracker();

        private readonly object _lock = new object();
        private string _switchTraceId = string.Empty;
        private DateTime _selectionTimestamp;
        private string _oldSn;
        private string _newSn;

        public DeviceSelectionTimingLog StartSelection(string oldSn, string newSn, DateTime timestamp)
        {
            string switchTraceId = Guid.NewGuid().ToString("N");
            lock (_lock)
            {
                _switchTraceId = switchTraceId;
                _selectionTimestamp = timestamp;
                _oldSn = oldSn;
                _newSn = newSn;
            }
            return new DeviceSelectionTimingLog("DeviceSelected", switchTraceId, timestamp, 0, oldSn, newSn);
        }

        public DeviceSelectionTimingLog MarkRightPageReady(string sn, string pageType, DateTime timestamp)
        {
            lock (_lock)
            {
                // Gives null before any selection, or when sn is not the latest selected device;
                // after selecting A then B, a ready call for A returns null.
                if (string.IsNullOrWhiteSpace(_switchTraceId) || sn != _newSn)
                {
                    return null;
                }

                // Selection at 10:00:00.000 and ready at 10:00:00.250 gives ElapsedMs 250; both
                // times come from callers.
                return new DeviceSelectionTimingLog("RightPageReady", _switchTraceId, timestamp, (timestamp - _selectionTimestamp).TotalMilliseconds, _oldSn, _newSn, pageType);
            }
        }
    }
}
