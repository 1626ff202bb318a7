/*
 * Result codes for one GPU present attempt, numbered from InvalidHandle as 0.
 */
namespace Brireria.UI.Program.Helper;

public enum GpuPresentOutcome
{
    InvalidHandle = 0,
    SkippedDuplicate = 1,
    Deferred = 2,
    Success = 3,
    Failed = 4
}
