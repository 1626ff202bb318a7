namespace Brireria.Bll.Device.Model.AMT.Enums;

/// <summary>
/// 电源开关类型
/// </summary>
public enum SwitchType
{
    /// <summary>
    /// 主电源
    /// </summary>
    Power,

    /// <summary>
    /// 待机
    /// </summary>
    Standby,

    /// <summary>
    /// 继电器电源
    /// </summary>
    RelayPower,

    /// <summary>
    /// 当前电源状态
    /// </summary>
    CurPower,
}
