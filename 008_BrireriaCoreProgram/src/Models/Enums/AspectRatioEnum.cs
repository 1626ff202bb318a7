/*
 * Aspect ratio choices; value 1 is not defined.
 */
namespace Brireria.Core.Program.Models.Enums;

public enum AspectRatioEnum
{
    AsInit = 0,
    As4_3 = 2,
    As16_9 = 3,
    AsCustom = 4
}
