/*
 * Ends every running process whose name matches processName, leaving the calling process alone
 * unless killCurrent is set.
 */
using System.Diagnostics;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper;

public static class ProcessHelper
{
    /// <summary>
    /// 关闭所有同名的程序
    /// </summary>
    /// <param name="processName"></param>
    /// <param name="killCurrent"></param>
    public static void KillAllProcess(string processName = "ViPlex Express", bool killCurrent = false)
    {
        // ProcessName carries no file extension, and the match against it is exact and
        // case-sensitive. The current process is recognized by comparing process ids with this
        // value.
        var currentId = Environment.ProcessId;

        //获取正在运行指定名称的所有进程 
        var processes = Process.GetProcesses()?.Where(x => x.ProcessName == processName);
        if (processes == null)
            return;
        foreach (var process in processes)
        {
            try
            {
                if (!killCurrent && process.Id == currentId)
                    continue;
                //杀死进程
                process.Kill();
            }
            catch (Exception ex)
            {
                // A failure to kill one process is logged, and the remaining processes are still
                // tried.
                NLogHelper.LogError("关闭进程失败", ex);
                continue;
            }
        }
    }
}
