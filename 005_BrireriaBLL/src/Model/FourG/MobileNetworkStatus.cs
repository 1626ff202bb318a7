/*
 * Public enum of mobile network statuses covering module, SIM and link outcomes.
 */
namespace Brireria.Bll.Model.FourG;

/// <summary>
/// 移动网络状态
/// </summary>
public enum MobileNetworkStatus
{
    /// <summary>
    /// Values are implicit from zero in declaration order, so inserting a member renumbers every
    /// later one.
    /// </summary>
    ModuleNotInstalled,
    ModuleAbnormality,
    SimCardNotRecognized,
    ApnNotApplication,
    SoftSimSuccess,
    SoftSimFailed,
    SoftSimUnknown,
    EntitySimSuccess,
    EntitySimFailed,
    EntitySimUnknown,
    ReadFailed,
    /// <summary>
    /// 检测与读取的结果：未读到、链路、SIM 卡与模块的状态
    /// </summary>
    None,
    DeviceNotFound,
    ModuleMessageReadingFailed,
    NotRecognizeSimCard,
    LinkOK,
    LinkError,
    WifiOK_SimcardOk,
    SimFail,
    SimFail_WifiOK,
    TimeOut_Sercive,
}
