namespace Brireria.Core.Program.Models.Enums;

/// <summary>
/// Play rule of a page (SceneData.Rules): by times, by times until its duration is full, or by
/// duration.
/// </summary>
public enum ProgramTimeControlTypeEnum
{
    TIMES,
    TIMES_COMPLETE,
    DURATION
}
