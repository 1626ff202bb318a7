namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// Navigation targets with explicit numbers. 28 and 29 are unused, so new entries must not
    /// assume the values are contiguous.
    /// </summary>
    public enum EnterEnum
    {
        //
        // 摘要:
        //     主页
        Main = 0,
        //
        // 摘要:
        //     黑屏状态
        BlackScreen = 1,
        //
        // 摘要:
        //     重启
        Restart = 2,
        //
        // 摘要:
        //     关机
        Back = 3,

        /// <summary>
        /// Entries without a summary are still used for navigation; keep their numbers fixed.
        /// </summary>
        Picture = 4,
        //
        // 摘要:
        //     网络
        NetWork = 5,
        //
        // 摘要:
        //     云服务器
        CloudServer = 6,

        ControlPlay = 7,

        ControlBase = 8,

        ControlSingle = 9,

        ControlMutiScreen = 10,
        //
        // 摘要:
        //     输入源
        InputSource = 11,
        //
        // 摘要:
        //     WiFi
        WiFi = 12,
        //
        // 摘要:
        //     AP
        AP = 13,
        //
        // 摘要:
        //     4G
        FourG = 14,
        //
        // 摘要:
        //     网络侦测
        NetworkDetection = 15,
        //
        // 摘要:
        //     时间管理
        TimeManager = 16,
        //
        // 摘要:
        //     在线方式
        OnLine = 17,
        //
        // 摘要:
        //     GPS
        GPS = 18,
        //
        // 摘要:
        //     外设管理
        Peripheral = 19,
        //
        // 摘要:
        //     多功能卡
        MultiFunctionCard = 20,
        //
        // 摘要:
        //     传感器
        PeripheralSensor = 21,
        //
        // 摘要:
        //     射频解码
        PeripheralRF = 22,
        //
        // 摘要:
        //     电池管理
        Power = 23,
        //
        // 摘要:
        //     亮度
        Brightness = 24,
        //
        // 摘要:
        //     色温
        ColorTemperature = 25,
        //
        // 摘要:
        //     屏体状态
        ScreenState = 26,
        //
        // 摘要:
        //     中控Tab
        ProgramControl = 27,
        //
        // 摘要:
        //     屏幕关于
        AboutScreen = 30,
        //
        // 摘要:
        //     设置LED
        SetLEDScreen = 31,
        //
        // 摘要:
        //     文本框
        TextBox = 32,
        //
        // 摘要:
        //     虚拟连线
        VirtualConnection = 33,
        //
        // 摘要:
        //     配置文件
        ConfigFiles = 34,
    }
}
