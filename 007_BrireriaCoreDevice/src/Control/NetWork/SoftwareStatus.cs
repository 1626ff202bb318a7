namespace brireria.Core.Device.Control.NetWork;

/// <summary>
/// 应用运行状态
/// </summary>
public enum SoftwareStatus
{
    Run,
    Stop
}
