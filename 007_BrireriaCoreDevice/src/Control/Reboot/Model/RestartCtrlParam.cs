namespace brireria.Core.Device.Control.Reboot.Model
{
    /// <summary>
    /// 立即重启的参数
    /// </summary>
    public class RestartCtrlParam
    {
        /// <summary>
        /// 启动码：0 普通重启，其余应急重启
        /// </summary>
        public int StartCode { get; set; }
    }
}
