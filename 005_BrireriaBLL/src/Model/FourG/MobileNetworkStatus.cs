namespace Brireria.Bll.Model.FourG;

/// <summary>
/// 移动网络状态
/// </summary>
public enum MobileNetworkStatus
{
    /// <summary>
    /// Implicit ordinals from zero; each SIM kind has success, failed and unknown states, while
    /// ReadFailed covers failure to query the module.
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
}
