/*
 * Names the debug tool tabs, from log files to the real-time log.
 */
namespace Brireria.UI.Toolsmenu.ViewModel
{
    public enum DebugToolsTab
    {
        LogFile,
        FileManager,
        UserSoftware,
        Ssh,
        RealTimeLog
    }
}
