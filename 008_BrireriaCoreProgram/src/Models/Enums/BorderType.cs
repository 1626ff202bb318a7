/*
 * Border kinds numbered 0 to 2: none, color or pattern.
 */
namespace Brireria.Core.Program.Models.Enums;

public enum BorderType
{
    NoneBorder = 0,
    ColorBorder = 1,
    PatternBorder = 2
}
