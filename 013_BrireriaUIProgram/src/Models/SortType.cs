/*
 * Sort direction; Asc is 0 and so is the default value.
 */
namespace Brireria.UI.Program.Models
{
    public enum SortType
    {
        Asc,
        Desc,
    }
}
