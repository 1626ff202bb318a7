/*
 * Office document kind as a byte: Word 0, Excel 1, Ppt 2.
 */
namespace Brireria.Core.Program.Models.Enums;

public enum OfficeDataType : byte
{
    Word = 0,
    Excel = 1,
    Ppt = 2
}
