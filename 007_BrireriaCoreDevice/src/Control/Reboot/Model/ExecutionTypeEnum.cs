/*
 * Two members; by declaration order IMMEDIATELY is 0 and Def is 1.
 */
namespace brireria.Core.Device.Control.Reboot.Model
{
    /// <summary>
    /// 重启执行方式：立即执行，或按定时条件执行（以大写名称发送）
    /// </summary>
    public enum ExecutionTypeEnum
    {
        IMMEDIATELY,
        Def
    }
}
