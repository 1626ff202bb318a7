/*
 * Asks Windows, through SetThreadExecutionState, to keep the system awake: PreventSleep sets a
 * continuous system-required state that lasts until RecoverSleep resets it to Continuous alone,
 * which allows normal idle sleep again.
 */
using System.Runtime.InteropServices;

namespace Brireria.Base.Utils.Helper;

public class SleepPreventer
{
    [Flags]
    public enum ExecutionState : uint
    {
        SystemRequired = 0x00000001,
        DisplayRequired = 0x00000002,
        Continuous = 0x80000000
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);

    public void PreventSleep()
    {
        SetThreadExecutionState(ExecutionState.Continuous | ExecutionState.SystemRequired);
    }

    public void RecoverSleep()
    {
        SetThreadExecutionState(ExecutionState.Continuous);
    }
}
