/*
 * Tracks the latest positive epoch, ignoring zero and negative ones; a restore epoch counts as
 * current only when it is positive and equal to that epoch.
 */
namespace Brireria.Base.Utils.Helper;

public sealed class DisplayTopologyEpochTracker
{
    public int CurrentEpoch { get; private set; }

    public void OnTopologyTransition(int epoch)
    {
        if (epoch > 0)
        {
            CurrentEpoch = epoch;
        }
    }

    public bool IsGpuRestoreEpochCurrent(int restoreEpoch)
    {
        return restoreEpoch > 0 && restoreEpoch == CurrentEpoch;
    }
}
