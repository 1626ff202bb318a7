/*
 * Rate-limits accepted events: TryAccept succeeds the first time and afterwards only once at least
 * the minimum interval has passed since the last accepted time, and Reset forgets that time.
 */
namespace Brireria.Base.Utils.Helper;

public sealed class ActivationRestoreGate
{
    private readonly TimeSpan _minimumInterval;
    private DateTime? _lastAcceptedUtc;

    public ActivationRestoreGate(TimeSpan minimumInterval)
    {
        if (minimumInterval < TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(minimumInterval));
        }

        _minimumInterval = minimumInterval;
    }

    public bool TryAccept(DateTime utcNow)
    {
        // Rejected calls do not move the reference time; with a 2 s interval, times 0, 1.5 and 2 s
        // give true, false, true.
        if (_lastAcceptedUtc.HasValue && utcNow - _lastAcceptedUtc.Value < _minimumInterval)
        {
            return false;
        }

        _lastAcceptedUtc = utcNow;
        return true;
    }

    public void Reset()
    {
        _lastAcceptedUtc = null;
    }
}
