/*
 * Two enums: program source codes and program type names.
 */
namespace Brireria.Core.Device.Program.Model;

/// <summary>
/// 节目状态
/// </summary>
public enum ProgramSource
{
    All = -1,
    Local,
    Cloud,
    InsertPlay = 3,
    UDisk = 4,
    /// <summary>
    /// Implicit numbering resumes after UDisk = 4: App is 5, TU 6, System 7.
    /// </summary>
    App,
    TU,
    System
}

public enum DeviceProgramType
{
    all,
    program,
    schedule,
    partialUpdate,
    /// <summary>
    /// U盘节目，不在终端节目列表中展示
    /// </summary>
    usbType,
}
