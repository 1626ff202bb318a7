namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// Implicit numbering from 0 in declaration order, so inserting a member shifts every later
    /// value.
    /// </summary>
    public enum WarnInfoEnum
    {
        /// <summary>
        /// 主板温度
        /// </summary>
        MainboardTemp= 0,
        /// <summary>
        /// 机箱风扇
        /// </summary>
        ChassisFan,
        /// <summary>
        /// CPU芯片温度
        /// </summary>
        CPUChipTemp,
        /// <summary>
        /// CPU
        /// </summary>
        CPU,
        /// <summary>
        /// 内存
        /// </summary>
        Memory,
        /// <summary>
        /// FPGA加载状态
        /// </summary>
        FPGA_Load_Status_On_SendingCard,
        /// <summary>
        /// FPGA DDR 初始状态
        /// </summary>
        FPGA_DDR_Init_Status_On_SendingCard,
        /// <summary>
        /// 网线断开
        /// </summary>
        NetworkCableDisconnect,
        /// <summary>
        /// HDMI断开
        /// </summary>
        HDMI_Disconnect
    }

}
