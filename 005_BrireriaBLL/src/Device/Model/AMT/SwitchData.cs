using System.Collections.Generic;

namespace Brireria.Bll.Device.Model.AMT;

/// <summary>
/// 电源开关的当前状态，"ON" / "OFF"（由继电器与多功能卡电源读出）
/// </summary>
public class SwitchData
{
    /// <summary>
    /// 主电源继电器
    /// </summary>
    public string Power { get; set; }

    /// <summary>
    /// 待机继电器
    /// </summary>
    public string Standby { get; set; }

    /// <summary>
    /// 多功能卡电源：任一路上电即为 "ON"
    /// </summary>
    public string CurrentPower { get; set; }
}

/// <summary>
/// 一路开关的用户数据：电源控制模式（1 定时，0 手动）与是否处于开启状态
/// </summary>
public class SwitchUserData
{
    public int PowerMode { get; set; }

    public bool IsCurrent { get; set; }
}
