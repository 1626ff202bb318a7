/*
 * Two insertion play kinds: TIMING (0) and PERIOD (1).
 */
namespace Brireria.Core.Program.Models.Enums;

public enum InsertPlayType
{
    TIMING,
    PERIOD
}
